using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Streaming: the selected attributes streamed by the meter into a CSV file.
    /// </summary>
    public partial class StreamingView : UserControl
    {
        public StreamingView()
        {
            InitializeComponent();
        }
    }
}
