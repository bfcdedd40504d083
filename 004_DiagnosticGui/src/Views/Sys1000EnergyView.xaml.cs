using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for Sys1000EnergyView.xaml
    /// </summary>
    public partial class Sys1000EnergyView : UserControl
    {
        public Sys1000EnergyView()
        {
            InitializeComponent();
        }
    }
}
