using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Live Raw data: the polled raw values, and the live zero of the same meters.
    /// </summary>
    public partial class LiveRawView : UserControl
    {
        public LiveRawView()
        {
            InitializeComponent();
        }
    }
}
