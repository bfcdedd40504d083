using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Observer.Abstract;
using DiagnosticGui.Constants;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Port settings saved under "Connection", and the connection state that the application
    /// service sends.
    /// </summary>
    public class ConnectionDetailsViewModel : BindableBase, IStoreValues, INotified<ApplicationStates>
    {
        [Ignore]
        public string Section => "Connection";

        public string Port { get => port; set => SetProperty(ref port, value); }

        public string LongPort { get => longPort; set => SetProperty(ref longPort, value); }

        public string BaudRate { get => baudRate; set => SetProperty(ref baudRate, value); }

        /// <summary>
        /// Seconds.
        /// </summary>
        public double ReadTimeout { get => readTimeout; set => SetProperty(ref readTimeout, value); }

        /// <summary>
        /// Seconds.
        /// </summary>
        public double WriteTimeout { get => writeTimeout; set => SetProperty(ref writeTimeout, value); }

        /// <summary>
        /// The port search (port list, USB detection) reads clsGlobals.IsSimulationActive before a
        /// port is built, so the chosen mode sets it; a connect then sets it from the port it builds.
        /// </summary>
        public Mode Mode { get => mode; set { if (SetProperty(ref mode, value)) clsGlobals.IsSimulationActive = value == Mode.Simulation; } }

        [Ignore]
        public bool IsConnected
        {
            get => isConnected;
            private set
            {
                if (SetProperty(ref isConnected, value))
                {
                    RaisePropertyChanged(nameof(IsDisconnected));
                }
            }
        }

        [Ignore]
        public bool IsDisconnected => !isConnected;

        /// <summary>
        /// States other than CONNECTED and DISCONNECTED leave the connection flags as they are.
        /// </summary>
        public void Update(ApplicationStates state)
        {
            switch (state)
            {
                case ApplicationStates.CONNECTED:
                    IsConnected = true;
                    break;
                case ApplicationStates.DISCONNECTED:
                    IsConnected = false;
                    break;
            }
        }

        private string port = string.Empty;
        private string longPort = string.Empty;
        private string baudRate = "115200";
        private double readTimeout = 2;
        private double writeTimeout = 2;
        private Mode mode;
        private bool isConnected;
    }
}
