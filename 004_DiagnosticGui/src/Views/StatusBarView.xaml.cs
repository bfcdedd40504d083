using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Status bar: the program's version and the update check.
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
