using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.States.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Service.Abstract;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Live zero: starts and stops the zero routine through the live controller, which polls the
    /// zeroing attributes and the calibration table into ApplicationService.LiveDetails and opens the
    /// live plot. It is shown inside the Live Raw data page, so it is initialized from there.
    /// </summary>
    public class LiveViewModel : NavigationViewModelBase
    {
        private readonly ITransferController<LiveViewModel> liveController;

        public IApplicationService ApplicationService { get; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public LiveViewModel(IApplicationService applicationService, ITransferController<LiveViewModel> liveController)
        {
            ApplicationService = applicationService;
            this.liveController = liveController;

            // Start and Stop follow the polling flag, so exactly one of them is enabled.
            StartCommand = new AsyncCommand(() => Toggle(true), () => !ApplicationService.LiveDetails.PollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveDetails.PollingActive);
            StopCommand = new AsyncCommand(() => Toggle(false), () => ApplicationService.LiveDetails.PollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveDetails.PollingActive);
        }

        /// <summary>
        /// Sets the labels for the connected device type, unless a zero is already being polled.
        /// </summary>
        public Task Initialize()
        {
            return liveController is IInitializeController initialize ? initialize.Initialize() : Task.CompletedTask;
        }

        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            return Initialize();
        }

        private Task Toggle(bool value)
        {
            return liveController is IStateToggle<bool> toggle ? toggle.Toggle(value) : Task.CompletedTask;
        }
    }
}
