/*
 * Code-behind for a WPF user control; the constructor only loads its markup-defined content.
 */
using System.Windows.Controls.Primitives;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for SidePanelView.xaml
    /// </summary>
    public partial class SidePanelView : System.Windows.Controls.UserControl
    {
        public SidePanelView()
        {
            // Named elements from the markup stay null until InitializeComponent has run.
            this.InitializeComponent();
        }
    }
}
