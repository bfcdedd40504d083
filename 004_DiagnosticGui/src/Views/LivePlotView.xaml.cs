using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Live zero plot window: the points the live controller adds while the zero runs.
    /// </summary>
    public partial class LivePlotView : UserControl
    {
        public LivePlotView()
        {
            InitializeComponent();
        }
    }
}
