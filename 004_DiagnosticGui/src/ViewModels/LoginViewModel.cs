/*
 * Dialog view model for entering credentials. The opener decides whether the user-name field is
 * shown. The dialog closes either with OK, carrying the user name and password, or with Cancel,
 * carrying nothing.
 */
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System.Windows.Input;
using DiagnosticGui.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels
{
    public class LoginViewModel : DialogViewModelBase, IPasswordViewModel
    {
        public LoginViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            // OK is enabled only when both fields are non-empty.
            OkCommand = new DelegateCommand(() =>
            {
                // The entered values are returned under NavParam.UserName and NavParam.Password
                // for the caller to read from the dialog result.
                RaiseRequestClose(new DialogResult(ButtonResult.OK, new DialogParameters { { "NavParam.UserName", UserName },
                                                                                            { "NavParam.Password", password }
                }));
            }, () => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                .ObservesProperty(() => UserName).ObservesProperty(() => Password);

            CancelCommand = new DelegateCommand(() =>
            {
                RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
            });
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public bool IsUserNameVisible
        {
            get => isUserNameVisible;
            set => SetProperty(ref isUserNameVisible, value);
        }

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            // NavParam.Param is read as a bool. When it is false the name field is hidden, and the
            // name supplied under NavParam.UserName is used instead, leaving only the password to
            // type.
            IsUserNameVisible = parameters.GetValue<bool>("NavParam.Param");

            //-- add the username only when it's needed because we could have a username from the initial login
            if (!IsUserNameVisible)
            {
                UserName = parameters.GetValue<string>("NavParam.UserName");
            }
        }

        #region Private Members

        private string userName;
        private string password;
        private bool isUserNameVisible;

        #endregion
    }
}
