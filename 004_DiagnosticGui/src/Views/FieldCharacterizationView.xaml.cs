using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    public partial class FieldCharacterizationView : UserControl
    {
        public FieldCharacterizationView()
        {
            InitializeComponent();
        }
    }
}
