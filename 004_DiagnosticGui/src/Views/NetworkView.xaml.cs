using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for NetworkView.xaml
    /// </summary>
    public partial class NetworkView : UserControl
    {

        /// <summary>
        /// Layout loading is the only work done here; keep logic out of code-behind.
        /// </summary>
        public NetworkView()
        {
            // Must run first so elements declared in NetworkView.xaml exist before any use.
            InitializeComponent();
        }
    }
}
