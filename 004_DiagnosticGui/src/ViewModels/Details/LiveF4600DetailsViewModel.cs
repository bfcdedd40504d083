/*
 * Holds settings and display state for the LiveF4600 view. This covers which waveform attribute to
 * read, how many sequences and reads to take, two plot models, download and polling flags, and a
 * fixed list of zeroing attributes. The class only stores these values; reading the device and
 * drawing the plots are done by the callers that set the properties.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;

using Diagnostic.Common.Data.Abstract;

using DiagnosticGui.ViewModels.Menu;

using OxyPlot;

namespace DiagnosticGui.ViewModels.Details
{
    public class LiveF4600DetailsViewModel : BindableBase
    {
        /// <summary>
        /// The default attribute name for the waveform read; callers can point it at another
        /// attribute through the setter.
        /// </summary>
        private string waveformAttribute = "FlowDataElectrode1";
        public string WaveformAttribute
        {
            get => waveformAttribute;
            set => SetProperty(ref waveformAttribute, value);
        }

        /// <summary>
        /// WaveformSequenceCount and WaveformSequenceReadCount start at 2 and 3. Their backing
        /// fields have names that differ from the properties, so search by property name when
        /// tracing their use.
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

        /// <summary>
        /// Kept apart from WaveformPlotModel so the zero plot and the waveform plot can be replaced
        /// independently. Both start null until a caller assigns them.
        /// </summary>
        private OxyPlot.PlotModel liveZeroPlotModel;
        public OxyPlot.PlotModel LiveZeroPlotModel
        {
            get => this.liveZeroPlotModel;
            set => SetProperty(ref this.liveZeroPlotModel, value);
        }

        /// <summary>
        /// Both flags start false, and only callers set them.
        /// </summary>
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
        /// and callers change its contents rather than replacing it. It holds the zeroing
        /// attributes that LiveF4600Controller polls; their labels are the ones the controller
        /// gives them on each read.
        /// </summary>
        public ObservableCollection<IDataDisplay> Attributes { get; } = new ObservableCollection<IDataDisplay>
        {
            new LabelValueViewModel { Name = "fmzerostatus", AttributeName = "fmzerostatus", ItemLabel = "Status:" },
            new LabelValueViewModel { Name = "fmcyclestogo", AttributeName = "fmcyclestogo", ItemLabel = "Cycles To Go:" },
            new LabelValueViewModel { Name = "fmzeroaverages", AttributeName = "fmzeroaverages", ItemLabel = "Running Zero:" },
            new LabelValueViewModel { Name = "fmoffset", AttributeName = "fmoffset", ItemLabel = "Zero Offset:" },
            new LabelValueViewModel { Name = "fmzeroretrycount", AttributeName = "fmzeroretrycount", ItemLabel = "Retries:" },
            new LabelValueViewModel { Name = "tofdeltazeroed", AttributeName = "tofdeltazeroed", ItemLabel = "tofDeltaZeroed:" }
        };

    }
}
