using System.Collections.ObjectModel;
using Prism.Mvvm;

using Diagnostic.Common.ViewModels;


using OxyPlot;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Live waveform and zero plots, plus attribute rows, for this device view.
    /// </summary>
    public class LiveF4600DetailsViewModel : BindableBase
    {
        /// <summary>
        /// Names the attribute that waveform data is read from. It starts as "FlowDataElectrode1".
        /// </summary>
        private string waveformAttribute = "FlowDataElectrode1";
        public string WaveformAttribute
        {
            get => waveformAttribute;
            set => SetProperty(ref waveformAttribute, value);
        }

        /// <summary>
        /// The default is 2 sequences and 3 reads per sequence. Both counts can be changed through
        /// binding.
        /// </summary>
        private int waveformWaveformSequenceCount = 2;
        public int WaveformSequenceCount
        {
            get => waveformWaveformSequenceCount;
            set => SetProperty(ref waveformWaveformSequenceCount, value);
        }

        private int waveformWaveformReadCount = 3;
        public int WaveformSequenceReadCount
        {
            get => waveformWaveformReadCount;
            set => SetProperty(ref waveformWaveformReadCount, value);
        }

        private OxyPlot.PlotModel waveformPlotModel;
        public OxyPlot.PlotModel WaveformPlotModel
        {
            get => this.waveformPlotModel;
            set => SetProperty(ref this.waveformPlotModel, value);
        }

        private OxyPlot.PlotModel liveZeroPlotModel;
        public OxyPlot.PlotModel LiveZeroPlotModel
        {
            get => this.liveZeroPlotModel;
            set => SetProperty(ref this.liveZeroPlotModel, value);
        }

        private bool isDownloadActive;
        public bool IsDownloadActive
        {
            get => this.isDownloadActive;
            set => SetProperty(ref this.isDownloadActive, value);
        }

        private bool isPollingActive;
        public bool IsPollingActive
        {
            get => this.isPollingActive;
            set => SetProperty(ref this.isPollingActive, value);
        }

        /// <summary>
        /// This is a get-only collection that is created once, so views bind to one fixed instance
        /// and callers change its contents rather than replacing it.
        /// </summary>
        public ObservableCollection<DataViewModelBase> Attributes { get; } = new ObservableCollection<DataViewModelBase>();

    }
}
