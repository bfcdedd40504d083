using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Data logging: recording, waveform capture, attribute export/reload/initialize, the device
    /// data log and the settings file.
    /// </summary>
    public partial class DataLogView : UserControl
    {
        public DataLogView()
        {
            InitializeComponent();
        }
    }
}
