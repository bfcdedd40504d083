using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    public partial class UserInputDialogView : UserControl
    {
        public UserInputDialogView()
        {
            InitializeComponent();
        }
    }
}
