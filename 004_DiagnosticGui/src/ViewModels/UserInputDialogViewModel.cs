using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Question dialog: shows "NavParams.Message" and closes with Yes, No or Cancel.
    /// </summary>
    public class UserInputDialogViewModel : DialogViewModelBase
    {
        public UserInputDialogViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            YesCommand = new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.Yes)));
            NoCommand = new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.No)));
            CancelCommand = new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.Cancel)));
        }

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        public ICommand YesCommand { get; }
        public ICommand NoCommand { get; }
        public ICommand CancelCommand { get; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            Message = parameters.GetValue<string>(NavParams.Message);
        }

        private string message;
    }
}
