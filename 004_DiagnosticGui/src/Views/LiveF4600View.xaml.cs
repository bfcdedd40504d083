using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Live page of the F4600 meters: live zero values and the waveform plot.
    /// </summary>
    public partial class LiveF4600View : UserControl
    {
        public LiveF4600View()
        {
            InitializeComponent();
        }
    }
}
