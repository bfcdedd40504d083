using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Live zero: the zeroing values and the calibration table; part of the Live Raw data page.
    /// </summary>
    public partial class LiveView : UserControl
    {
        public LiveView()
        {
            InitializeComponent();
        }
    }
}
