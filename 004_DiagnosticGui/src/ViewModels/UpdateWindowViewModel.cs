/*
 * Runs the update dialog. On opening it subscribes to the update service's message and activity
 * events, applies an optional update mode, and starts an update check. When that check finishes,
 * OK is shown, and Cancel is hidden if no update version was found. OK then closes the dialog or
 * starts installation. Cancel cancels the current token and closes with a Cancel result. Service
 * events set the Message, Progress, IsIndeterminate and IsBusy properties for the view.
 */
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DiagnosticGui.ViewModels
{
    public class UpdateWindowViewModel : DialogViewModelBase
    {
        private string message;
        private bool isBusy;
        private double progress;
        private bool isOkVisible;
        private bool isCancelVisible;
        private readonly IUpdateService updateService;

        /// <summary>
        /// A new token source is created each time the dialog opens and each time OK is pressed.
        /// Cancel only cancels the token source that is current at that moment.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public UpdateWindowViewModel(IUpdateService updateService, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            this.updateService = updateService;

            this.CancelCommand = new DelegateCommand(this.OnCancel);
            this.OkCommand = new AsyncCommand(this.OnOk);

            //By Default Cancel Button Would be visible only.
            this.IsCancelVisible = true;
        }

        public string Message { get => this.message; set => this.SetProperty(ref this.message, value); }
        public bool IsBusy { get => this.isBusy; set => this.SetProperty(ref this.isBusy, value); }

        public double Progress
        {
            get => this.progress;
            set => this.SetProperty(ref this.progress, value);
        }

        public bool IsIndeterminate { get => this.isIndeterminate; set => this.SetProperty(ref this.isIndeterminate, value); }
        public bool IsOKVisible { get => this.isOkVisible; set => this.SetProperty(ref this.isOkVisible, value); }
        public bool IsCancelVisible { get => this.isCancelVisible; set => this.SetProperty(ref this.isCancelVisible, value); }

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Starts as true, so the progress display is indeterminate until an activity event says
        /// otherwise.
        /// </summary>
        private bool isIndeterminate = true;

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            this.Progress = 0;
            // A new token source for each opening, so a cancellation from an earlier showing does
            // not stop this check.
            this.tokenSource = new CancellationTokenSource();

            this.updateService.OnUpdate += this.OnUpdate;
            if (this.updateService is IActivityNotifier activityNotifier)
            {
                activityNotifier.ActivityHandler += this.OnActivityChanged;
                activityNotifier.ActivityProgressHandler += this.OnActivityProgress;
            }

            // The update mode is applied only when the caller passed this parameter and the
            // service implements IInitialize. Otherwise no mode is set before the check starts.
            if (parameters.ContainsKey("NavParam.Param"))
            {
                if (this.updateService is IInitialize initialize)
                {
                    initialize.Initialize(parameters.GetValue<UpdateMode>("NavParam.Param"));
                }
            }

            // The continuation runs whether the check completed, faulted or was cancelled. If
            // UpdateVersion is still null afterwards, it is read as no update, which leaves OK as
            // the only button.
            this.updateService.CheckForUpdates(this.tokenSource.Token)
                .ContinueWith(task => Task.Factory.StartNew(() =>
                {
                    if (this.updateService.UpdateVersion == null)
                    {
                        this.IsCancelVisible = false;
                    }

                    return this.IsOKVisible = true;
                }));
        }

        public override void OnDialogClosed()
        {
            base.OnDialogClosed();

            if (this.updateService is IActivityNotifier activityNotifier)
            {
                activityNotifier.ActivityHandler -= this.OnActivityChanged;
            }

            this.updateService.OnUpdate -= this.OnUpdate;
        }

        private void OnUpdate(object sender, string message)
        {
            this.Message = message;
            LogFile.LogInfo(message, false, false);
        }

        private void OnActivityChanged(object sender, ActivityArgs e)
        {
            this.IsIndeterminate = e.IsIndeterminate;
            // Indeterminate activity resets Progress to 0, so an old percentage is not kept into
            // the next determinate phase.
            if (this.IsIndeterminate)
            {
                this.Progress = 0;
            }

            this.IsBusy = e.IsActive;
        }

        private void OnActivityProgress(object sender, ActivityProgressEventArgs e) => this.Progress = e.ProgressPercentage;

        private void OnCancel()
        {
            this.tokenSource.Cancel();
            this.RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        private Task OnOk()
        {
            // Installation gets its own token source, so pressing Cancel during installation
            // cancels this token rather than the one used for the check.
            this.tokenSource = new CancellationTokenSource();
            this.IsOKVisible = true;
            // With no update version there is nothing to install, so OK just closes the dialog
            // with an OK result.
            if (this.updateService.UpdateVersion == null)
            {
                this.RaiseRequestClose(new DialogResult(ButtonResult.OK));
                return Task.CompletedTask;
            }

            return this.updateService.InstallUpdate(this.tokenSource.Token);
        }
    }
}
