using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    public partial class ElbowCorrectionView : UserControl
    {
        public ElbowCorrectionView()
        {
            InitializeComponent();
        }
    }
}
