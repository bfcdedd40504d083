using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for AlarmWarningView.xaml
    /// </summary>
    public partial class AlarmWarningView : UserControl
    {
        public AlarmWarningView()
        {
            InitializeComponent();
        }
    }
}
