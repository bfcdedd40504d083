using System;
using System.Reflection;
using System.Windows;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    public class StatusBarViewModel : PageViewModelBase
    {
        private string version;
        private bool isBusy;
        private bool isIndeterminate;
        private int progress;
        private string activityMessage;

        public string Version
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public bool IsIndeterminate { get => isIndeterminate; set => SetProperty(ref isIndeterminate, value); }
        public int Progress { get => progress; set => SetProperty(ref progress, value); }
        public string ActivityMessage { get => activityMessage; set => SetProperty(ref activityMessage, value); }

        public System.Windows.Input.ICommand UpdateCommand { get; }

        private readonly IWindowService windowService;

        public StatusBarViewModel(IWindowService windowService, IEventAggregator eventAggregator)
        {
            UpdateCommand = new DelegateCommand(OnUpdate);

            this.windowService = windowService;
            // The version shown is the version of the assembly this code runs in.
            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Long operations announce their notifier; the status bar shows its activity and progress.
            eventAggregator.GetEvent<ActivityNotifierEvent>().Subscribe(OnActivityNotifier);
        }

        /// <summary>
        /// A notifier can be announced again (each firmware update announces the same controller),
        /// so the handlers are removed before they are added. The notifier detaches them on dispose.
        /// </summary>
        private void OnActivityNotifier(IActivityNotifier notifier)
        {
            Detach(notifier);
            notifier.ActivityHandler += OnActivity;
            notifier.ActivityProgressHandler += OnActivityProgress;
            notifier.OnDisposeAction = Detach;
        }

        private void Detach(IActivityNotifier notifier)
        {
            notifier.ActivityHandler -= OnActivity;
            notifier.ActivityProgressHandler -= OnActivityProgress;
        }

        /// <summary>
        /// Raised on worker threads; as in the other activity handlers, the scalar properties are
        /// set directly and the bindings carry the change to the UI thread.
        /// </summary>
        private void OnActivity(object sender, ActivityArgs e)
        {
            IsIndeterminate = e.IsIndeterminate;
            if (!e.IsActive)
            {
                Progress = 0;
                ActivityMessage = string.Empty;
            }

            IsBusy = e.IsActive;
        }

        private void OnActivityProgress(object sender, ActivityProgressEventArgs e)
        {
            Progress = e.ProgressPercentage;
            ActivityMessage = e.Message;
        }

        /// <summary>
        /// Opens the update window as a dialog sized to its content; the dialog result is ignored.
        /// </summary>
        private void OnUpdate()
        {
            var parameters = new DialogParameters();
            // The cast assumes the window service also implements Prism's IDialogService; if it
            // does not, this throws InvalidCastException.
            parameters.Add("NavParams.Size", SizeToContent.WidthAndHeight);
            ((IDialogService)windowService).ShowDialog("UpdateModeWindowViewModel", parameters, _ => { });
        }
    }
}
