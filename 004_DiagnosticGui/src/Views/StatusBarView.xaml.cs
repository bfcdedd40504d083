using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Status bar: the program's version, the activity of long operations and the update check.
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
