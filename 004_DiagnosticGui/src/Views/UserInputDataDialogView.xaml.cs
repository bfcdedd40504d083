using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    public partial class UserInputDataDialogView : UserControl
    {
        public UserInputDataDialogView()
        {
            InitializeComponent();
        }
    }
}
