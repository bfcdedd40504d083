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
    /// Live Raw data page: starts and stops the raw polling of flow, electrode, output and empty-pipe
    /// values into ApplicationService.LiveRawDetails, and holds the live zero of the same meters.
    /// </summary>
    public class LiveRawViewModel : NavigationViewModelBase
    {
        private readonly ITransferController<LiveRawViewModel> liveRawController;

        public IApplicationService ApplicationService { get; }

        /// <summary>
        /// The live zero part of the page.
        /// </summary>
        public LiveViewModel Live { get; }

        public ICommand StartCommand { get; }

        public ICommand StopCommand { get; }

        public LiveRawViewModel(IApplicationService applicationService, ITransferController<LiveRawViewModel> liveRawController, LiveViewModel live)
        {
            ApplicationService = applicationService;
            this.liveRawController = liveRawController;
            Live = live;

            StartCommand = new AsyncCommand(() => Toggle(true), () => !ApplicationService.LiveRawDetails.PollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveRawDetails.PollingActive);
            StopCommand = new AsyncCommand(() => Toggle(false), () => ApplicationService.LiveRawDetails.PollingActive, this)
                .ObservesProperty(() => ApplicationService.LiveRawDetails.PollingActive);
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            if (liveRawController is IInitializeController initialize)
            {
                await initialize.Initialize();
            }

            await Live.Initialize();
        }

        private Task Toggle(bool value)
        {
            return liveRawController is IStateToggle<bool> toggle ? toggle.Toggle(value) : Task.CompletedTask;
        }
    }
}
