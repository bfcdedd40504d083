using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// About window: version, contact details and change log.
    /// </summary>
    public partial class AboutWindowView : UserControl
    {
        public AboutWindowView()
        {
            InitializeComponent();
        }
    }
}
