using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.States.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Details;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Live page of the F4600 meters: the live zero (polled attributes and the zero plot) and the
    /// waveform download, both shown from ApplicationService.LiveF4600Details.
    /// </summary>
    public class LiveF4600ViewModel : NavigationViewModelBase
    {
        private readonly ITransferController<LiveF4600ViewModel> liveController;
        private readonly ITransferController<LiveF4600DetailsViewModel> waveformController;

        public IApplicationService ApplicationService { get; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public ICommand PauseCommand { get; }

        public ICommand DownloadWaveformCommand { get; }

        public ICommand CancelWaveformCommand { get; }

        public LiveF4600ViewModel(IApplicationService applicationService,
            ITransferController<LiveF4600ViewModel> liveController,
            ITransferController<LiveF4600DetailsViewModel> waveformController,
            IObserverNotifier<ApplicationStates> applicationNotifier)
        {
            ApplicationService = applicationService;
            this.liveController = liveController;
            this.waveformController = waveformController;

            // Neither controller subscribes itself; a disconnect reaches them through this page.
            if (liveController is INotified<ApplicationStates> liveNotified)
            {
                applicationNotifier.Subscribe(liveNotified);
            }

            if (waveformController is INotified<ApplicationStates> waveformNotified)
            {
                applicationNotifier.Subscribe(waveformNotified);
            }

            var details = ApplicationService.LiveF4600Details;
            StartCommand = new AsyncCommand(() => Toggle(true), () => !details.IsPollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveF4600Details.IsPollingActive);
            StopCommand = new AsyncCommand(() => Toggle(false), () => details.IsPollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveF4600Details.IsPollingActive);
            PauseCommand = new AsyncCommand(() => this.liveController.Pause(), () => details.IsPollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveF4600Details.IsPollingActive);
            DownloadWaveformCommand = new AsyncCommand(() => this.waveformController.Begin(), () => !details.IsDownloadActive, this)
                .ObservesProperty(() => ApplicationService.LiveF4600Details.IsDownloadActive);
            CancelWaveformCommand = new AsyncCommand(() => this.waveformController.Cancel(), () => details.IsDownloadActive, this)
                .ObservesProperty(() => ApplicationService.LiveF4600Details.IsDownloadActive);
        }

        private Task Toggle(bool value)
        {
            return liveController is IStateToggle<bool> toggle ? toggle.Toggle(value) : Task.CompletedTask;
        }
    }
}
