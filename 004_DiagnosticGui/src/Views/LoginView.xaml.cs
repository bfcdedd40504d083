using System.Windows;
using System.Windows.Controls;
using DiagnosticGui.ViewModels.Abstract;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Login dialog. A PasswordBox cannot be bound, so its text is passed to the view model here.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is IPasswordViewModel viewModel)
            {
                viewModel.Password = PasswordInput.Password;
            }
        }
    }
}
