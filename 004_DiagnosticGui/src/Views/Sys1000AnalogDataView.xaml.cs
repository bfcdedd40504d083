using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for Sys1000AnalogDataView.xaml
    /// </summary>
    public partial class Sys1000AnalogDataView : UserControl
    {
        public Sys1000AnalogDataView()
        {
            InitializeComponent();
        }
    }
}
