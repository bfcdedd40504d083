using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for BACNetObjectView.xaml
    /// </summary>
    public partial class BACNetObjectView : UserControl
    {
        public BACNetObjectView()
        {
            InitializeComponent();
        }
    }
}
