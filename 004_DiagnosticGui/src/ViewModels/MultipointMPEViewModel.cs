/*
 * Drives a multipoint calibration screen by passing each command to a shared record operations
 * service, without reading or computing calibration values itself. Navigation, refresh and a
 * successful load only set MPCReadingPending on that service, so they mark a read as wanted rather
 * than performing one. Save, load and the two recalculations place their service call between
 * DeviceEvents.UpdateLogStartLocation and DeviceEvents.ExportDeviceEvent, which receives the
 * stored start location and the current log length. Save, refresh and both recalculations run on a
 * worker task from Task.Factory.StartNew, load awaits its service call, and folder selection runs
 * synchronously.
 */
namespace DiagnosticGui.ViewModels
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Diagnostic.Common;
    using Diagnostic.Common.Command;
    using Diagnostic.Common.Constants;
    using Diagnostic.Common.Events;
    using Diagnostic.Common.Logging;
    using Diagnostic.Common.Services.Abstract;
    using Diagnostic.Common.Util.Abstract;
    using Diagnostic.Common.ViewModels;
    using DiagnosticGui.Constants;
    using DiagnosticGui.Service;
    using DiagnosticGui.Service.Abstract;
    using Prism.Regions;
    using Prism.Services.Dialogs;

    /// <summary>
    /// Receives every service through its constructor and creates each command once there, so the
    /// command properties never change after construction.
    /// </summary>
    public class MultipointMPEViewModel : NavigationViewModelBase
    {
        #region Services

        private readonly IResourceUtil resourceUtil;
        private readonly IWindowService windowService;
        private readonly IRecordOperationsService recordOperationsService;
        private readonly ICommunicationService communicationService;

        #endregion

        #region Commands

        public ICommand SaveValueCommand { get; }

        public ICommand LoadValueCommand { get; }

        public ICommand RefreshCommand { get; }
        
        public ICommand RecalculateTableCommand { get; }

        public ICommand RecalculateFactorCommand { get; }

        public ICommand SelectDirectoryCommand { get; }

        #endregion

        #region Notifier

        /// <summary>
        /// Refers to the same object as ApplicationService, cast to its notifier interface; the
        /// explicit cast in the constructor throws InvalidCastException if the supplied application
        /// service does not implement that interface.
        /// </summary>
        private readonly Diagnostic.Common.Observer.Abstract.IObserverNotifier<ApplicationStates> applicationNotifier;

        #endregion

        #region Constructor

        public MultipointMPEViewModel(IApplicationService applicationService, IResourceUtil resourceUtil, IWindowService windowService,
            ICommunicationService communicationService, IRecordOperationsService recordOperationsService)
        {
            this.ApplicationService = applicationService;

            this.resourceUtil = resourceUtil;
            this.windowService = windowService;
            this.recordOperationsService = recordOperationsService;
            this.communicationService = communicationService;
            this.applicationNotifier = (Diagnostic.Common.Observer.Abstract.IObserverNotifier<ApplicationStates>) applicationService;

            this.SaveValueCommand = new AsyncCommand(this.OnSaveValues);
            this.LoadValueCommand = new AsyncCommand(this.OnLoadValues);
            this.RefreshCommand = new AsyncCommand(this.OnRefresh);
            this.SelectDirectoryCommand = new AsyncCommand(this.OnSelectDirectory);
            this.RecalculateTableCommand = new AsyncCommand(this.OnRecalculateTable);
            this.RecalculateFactorCommand = new AsyncCommand(this.OnRecalculateFactor);
        }

        #endregion

        #region Properties

        public IApplicationService ApplicationService { get; }

        #endregion

        #region View Overrides

        /// <summary>
        /// Does no work of its own and returns an already completed task. On firmware that
        /// IsMPCSupported accepts, entering the view marks a calibration read as pending; on any
        /// other firmware nothing changes.
        /// </summary>
        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            if (this.resourceUtil.IsMPCSupported(ApplicationService.DeviceDetails.FirmwareVersion))
            {
                this.recordOperationsService.MPCReadingPending = true;
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Internal Methods


        /// <summary>
        /// Runs synchronously on the calling thread rather than on a worker task. Only an OK result
        /// replaces MultipointFileDetails.FilePath, so cancelling the dialog keeps the previous
        /// path.
        /// </summary>
        private Task OnSelectDirectory()
        {
            
            var result = this.windowService.SelectFolderDialog(String.Empty, String.Empty);
            if (result.Result == ButtonResult.OK)
            {
                // The chosen folder arrives in the dialog result's parameter collection, not as a
                // direct return value.
                this.ApplicationService.MultipointFileDetails.FilePath = result.Parameters.GetValue<string>("Constants.FilePath");
            }
            return Task.CompletedTask;

        }

        private Task OnSaveValues()
        {
            // Read here, outside the lambda, so logs and events carry this method's name rather
            // than the name of the anonymous method the task runs.
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.MPC_SAVE);
                    
                    // The busy state covers only the service call. The device event below is
                    // exported after the state is cleared, and only when the save did not throw.
                    UiServices.SetBusyState();
                    recordOperationsService.MPCSaveValuesWrapper(FileTypeEnum.MPC_EXPORT_FILE);
                    UiServices.ClearBusyState();

                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.MPC_SAVE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (Exception ex)
                {
                    // A failed save jumps past the clear above, so the busy state ends here.
                    UiServices.ClearBusyState();
                    var msg = "Error Saving MPC Attributes";
                    LogFile.LogError(function, msg, ex, false, false, false);
                }
            });

        }


        /// <summary>
        /// Unlike the other device actions, this one is not pushed to a worker task. It awaits the
        /// service directly and catches every exception, so the returned task does not fault.
        /// </summary>
        private async Task OnLoadValues()
        {   
            var function = MethodBase.GetCurrentMethod().Name;
            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.MPC_LOAD);

                // Published before the load, so listeners see CONNECTED or DISCONNECTED as the
                // connection stands when the load starts.
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                // The service's boolean result decides the follow-up: only true marks a read as
                // pending, while false still exports the load event below.
                if (await recordOperationsService.MPCLoadValuesWrapper(FileTypeEnum.MPC_EXPORT_FILE, false))
                {
                    recordOperationsService.MPCReadingPending = true;
                }

                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.MPC_LOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                // Read again rather than reused, so a connection change during the load is
                // reported. An exception earlier in the block skips both this call and the event
                // export.
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            catch (Exception ex)
            {
                var msg = "Error Loading MPC Attributes";
                LogFile.LogError(function, msg, ex, false, false, false);
            }

        }


        /// <summary>
        /// Checks run in a fixed order and the first match wins: not connected, then bootloader
        /// active, then firmware support. For example, a connected device outside the bootloader,
        /// on supported firmware, with MPCState neither NOT_USED nor TIMER_COMPLETE only gets the
        /// in-progress warning. Refresh exports no device event after setting the log start
        /// location.
        /// </summary>
        private Task OnRefresh()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.MPC_READ_ALL);
                    
                    if (!communicationService.Communication.IsConnected)
                    {
                        LogFile.LogWarning("Multipoint Calibration Data Not Available: Device not connected ..");
                    }
                    else if (communicationService.IsBootLoaderActive)
                    {
                        LogFile.LogWarning("Multipoint Calibration Data Not Available: Connected to Bootloader..");
                    }
                    else if (resourceUtil.IsMPCSupported(ApplicationService.DeviceDetails.FirmwareVersion))
                    {
                        // These two states are the only ones in which refresh requests a new read.
                        if (recordOperationsService.MPCState == MPCState.NOT_USED || recordOperationsService.MPCState == MPCState.TIMER_COMPLETE)
                        {
                            recordOperationsService.MPCReadingPending = true;
                        }
                        else
                        {
                            LogFile.LogWarning("Multipoint Calibration Update In progress, please wait ..");
                        }
                    }
                    else
                        LogFile.LogWarning($"Multipoint Calibration Data Not Available, Unsupported Firmware Version/Device: {ApplicationService.DeviceDetails.FirmwareVersion}, {clsGlobals.DeviceType}");

                }
                catch (Exception ex)
                {
                    var error = "Refreshing MPC Data";
                    // Uses the three-argument LogError overload, unlike the other handlers, which
                    // pass three extra false flags.
                    LogFile.LogError(function, error, ex);
                }
            });
        }


        /// <summary>
        /// Requests the recalculation with the CALC_FACTOR option on a worker task, passing false
        /// as the second argument. The device event is exported only if the service call returns
        /// without throwing, and any exception is only logged.
        /// </summary>
        private Task OnRecalculateFactor()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.MPC_RECALCULATE_FACTOR);

                    
                    recordOperationsService.MPCRecalculateWrapper(APP_MPE_CalibrationCalculate.APPMPECALIBRATION_CALC_FACTOR, false);
                    
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.MPC_RECALCULATE_FACTOR, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function ?? "", "Unable to Recalculate Table", ex, false, false, false);
                }
            });
        }

        /// <summary>
        /// Follows the same flow as the factor handler but uses the CALC_TABLE option, so both
        /// recalculations share the wrapper and differ only in that argument.
        /// </summary>
        private Task OnRecalculateTable()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.MPC_RECALCULATE_TABLE);

                    
                    recordOperationsService.MPCRecalculateWrapper(APP_MPE_CalibrationCalculate.APPMPECALIBRATION_CALC_TABLE, false);
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.MPC_RECALCULATE_TABLE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function ?? "", "Unable to Recalculate Factor then Table", ex, false, false, false);
                }
            });
        }


        #endregion
    }
}
