using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for TerminalView.xaml
    /// </summary>
    public partial class TerminalView : UserControl
    {
        /// <summary>
        /// The terminal screen's layout comes entirely from its XAML file.
        /// </summary>
        public TerminalView()
        {
            // Loads TerminalView.xaml; named controls are unset until this call returns.
            InitializeComponent();
        }
    }
}
