/*
 * Holds the text of a raw live readout as string properties, one per reading such as Flowrate,
 * FlowE0, FREQO, AOUT1mA and the DO status values. It also holds the labels LiveLabel2 to
 * LiveLabel7, Elect1Active and a polling flag. Nothing here computes or converts: callers format
 * each reading, assign it, and the setters pass it through SetProperty for the view. Unlike
 * LiveDetailsViewModel it has no constructor wiring, interpolation list or plot, so a plain new
 * instance is ready to use.
 */
using Diagnostic.Common.Data.Abstract;

namespace DiagnosticGui.ViewModels.Details
{
    public class LiveRawDetailsViewModel : BindableKeyValue
    {
        /// <summary>
        /// Readings start null and hold whatever text the caller formats. The class never parses
        /// them, so units and precision are decided where each value is produced.
        /// </summary>
        private string flowrate;
        public string Flowrate
        {
            get => flowrate;
            set => SetProperty(ref flowrate, value);
        }

        private string baseVelocity;
        public string BaseVelocity
        {
            get => baseVelocity;
            set => SetProperty(ref baseVelocity, value);
        }

        private string pipeVelocity;
        public string PipeVelocity
        {
            get => pipeVelocity;
            set => SetProperty(ref pipeVelocity, value);
        }

        private string flowE0;
        public string FlowE0
        {
            get => flowE0;
            set => SetProperty(ref flowE0, value);
        }


        private string flowE1;
        public string FlowE1
        {
            get => flowE1;
            set => SetProperty(ref flowE1, value);
        }

        private string fREQO;
        public string FREQO
        {
            get => fREQO;
            set => SetProperty(ref fREQO, value);
        }

        /// <summary>
        /// AOUT1mA and AOUT1V are independent properties; setting one leaves the other unchanged.
        /// </summary>
        private string aOUT1mA;
        public string AOUT1mA
        {
            get => aOUT1mA;
            set => SetProperty(ref aOUT1mA, value);
        }

        private string aOUT1V;
        public string AOUT1V
        {
            get => aOUT1V;
            set => SetProperty(ref aOUT1V, value);
        }

        private string dO1status;
        public string DO1status
        {
            get => dO1status;
            set => SetProperty(ref dO1status, value);
        }

        private string dO2status;
        public string DO2status
        {
            get => dO2status;
            set => SetProperty(ref dO2status, value);
        }

        private string dO3status;
        public string DO3status
        {
            get => dO3status;
            set => SetProperty(ref dO3status, value);
        }

        private string emptyPipe;
        public string EmptyPipe
        {
            get => emptyPipe;
            set => SetProperty(ref emptyPipe, value);
        }

        /// <summary>
        /// The labels begin at LiveLabel2, and this class has no LiveLabel1. Bindings written for
        /// LiveDetailsViewModel that use LiveLabel1 find no such property here.
        /// </summary>
        private string liveLabel2;
        public string LiveLabel2
        {
            get => liveLabel2;
            set => SetProperty(ref liveLabel2, value);
        }

        private string liveLabel3;
        public string LiveLabel3
        {
            get => liveLabel3;
            set => SetProperty(ref liveLabel3, value);
        }

        private string liveLabel4 = string.Empty;
        public string LiveLabel4
        {
            get => liveLabel4;
            set => SetProperty(ref liveLabel4, value);
        }

        private string liveLabel5;
        public string LiveLabel5
        {
            get => liveLabel5;
            set => SetProperty(ref liveLabel5, value);
        }

        private string liveLabel6;
        public string LiveLabel6
        {
            get => liveLabel6;
            set => SetProperty(ref liveLabel6, value);
        }

        private string liveLabel7;
        public string LiveLabel7
        {
            get => liveLabel7;
            set => SetProperty(ref liveLabel7, value);
        }

        private string elect1Active;
        public string Elect1Active
        {
            get => this.elect1Active;
            set => SetProperty(ref this.elect1Active, value);
        }

        /// <summary>
        /// Starts false; like the readings, only callers change it.
        /// </summary>
        private bool pollingActive = false;
        public bool PollingActive
        {
            get => pollingActive;
            set => SetProperty(ref pollingActive, value);
        }
    }
}
