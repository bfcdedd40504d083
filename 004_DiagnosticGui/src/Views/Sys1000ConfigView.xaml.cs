using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for Sys1000ConfigView.xaml
    /// </summary>
    public partial class Sys1000ConfigView : UserControl
    {
        /// <summary>
        /// Only loads the layout; the view keeps no state of its own.
        /// </summary>
        public Sys1000ConfigView()
        {
            // Loads Sys1000ConfigView.xaml; any element access must follow this call.
            InitializeComponent();
        }
    }
}
