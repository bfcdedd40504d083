using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for EnergyView.xaml
    /// </summary>
    public partial class EnergyView : UserControl
    {
        public EnergyView()
        {
            InitializeComponent();
        }
    }
}
