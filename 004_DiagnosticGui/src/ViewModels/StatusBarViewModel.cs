using System;
using System.Reflection;
using System.Windows;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    public class StatusBarViewModel : PageViewModelBase
    {
        private string version;

        public string Version
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        public System.Windows.Input.ICommand UpdateCommand { get; }

        private readonly IWindowService windowService;

        public StatusBarViewModel(IWindowService windowService)
        {
            UpdateCommand = new DelegateCommand(OnUpdate);

            this.windowService = windowService;
            // The version shown is the version of the assembly this code runs in.
            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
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
