using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Update window: the update service's message, its progress, OK and Cancel.
    /// </summary>
    public partial class UpdateWindowView : UserControl
    {
        public UpdateWindowView()
        {
            InitializeComponent();
        }
    }
}
