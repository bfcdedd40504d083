using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for TotalsView.xaml
    /// </summary>
    public partial class TotalsView : UserControl
    {
        public TotalsView()
        {
            InitializeComponent();
        }
    }
}
