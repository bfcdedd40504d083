/*
 * Lets the user copy elbow-correction attributes between the connected device and an export file.
 * Arriving on the view starts the transfer controller, and leaving cancels it. Load writes the
 * file's attributes to the device and restarts the transfer on success. Save reads the attributes
 * from the device into the output file on a background task. Around each operation a device event
 * is exported for the log range written since the operation started, and connection state is
 * reported before and after the work.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using Prism.Events;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    public class ElbowCorrectionViewModel : NavigationViewModelBase
    {
        private readonly IResourceUtil resourceUtil;
        private readonly ICommunicationService communicationService;
        private readonly ITransferController<ElbowCorrectionViewModel> transferController;
        private readonly IRecordOperationsService recordOperationsService;
        private readonly IObserverNotifier<ApplicationStates> observerNotifier;

        public IApplicationService ApplicationService { get; }

        public ICommand SaveValuesCommand { get; }

        public ICommand LoadValuesCommand { get; }

        /// <summary>
        /// ApplicationService is assigned before the commands, so ObservesProperty can follow
        /// its ElbowCorrectionDetails.
        /// </summary>
        public ElbowCorrectionViewModel(IResourceUtil resourceUtil, IApplicationService applicationService, ICommunicationService communicationService, ITransferController<ElbowCorrectionViewModel> transferController, IRecordOperationsService recordOperationsService)
        {
            ApplicationService = applicationService;
            SaveValuesCommand = new AsyncCommand(OnSaveValues);
            // The load command is disabled while ElbowCorrectionDetails.ElbowReadingPending is
            // true, and it is re-evaluated whenever that property changes.
            LoadValuesCommand = new AsyncCommand(OnLoadValues, () => !ApplicationService.ElbowCorrectionDetails.ElbowReadingPending).ObservesProperty(() => ApplicationService.ElbowCorrectionDetails.ElbowReadingPending);
            this.resourceUtil = resourceUtil;
            this.communicationService = communicationService;
            this.transferController = transferController;
            this.recordOperationsService = recordOperationsService;

            // The same object serves as the application service and as the state notifier; if it
            // does not implement IObserverNotifier, this cast throws during construction.
            observerNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
        }

        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            transferController.Begin();
            return base.OnNavigated(context, token);
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            transferController.Cancel();
            base.OnNavigatedFrom(navigationContext);
        }

        private async Task OnLoadValues()
        {
            // The method name tags the log entries and the device event written by this operation.
            string function = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                // Marks where in the log this load starts, so ExportDeviceEvent below can cover
                // only the lines written since.
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.ELBOW_LOAD);
                observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                // Firmware support is checked first; when unsupported, only a warning with the
                // returned reason is logged and the device is not written.
                if (resourceUtil.IsElbowCorrectionSupported(ApplicationService.DeviceDetails.FirmwareVersion, out var elbowCorrectionNotSupportedReason))
                {
                    if (await recordOperationsService.WriteAllAttributesFromFileToDevice(FileTypeEnum.ELBOW_EXPORT_FILE))
                    {
                        clsConfig.OutputFunction("ELBOW_LOAD_SUCCESS");
                        // After a successful write, transfer starts again so the view reflects the
                        // values now on the device.
                        await transferController.Begin();
                    }
                    else
                    {
                        clsConfig.OutputFunction("ELBOW_LOAD_FAILED");
                    }
                }
                else
                {
                    LogFile.LogWarning(function, $"Elbow Correction Not Supported: {elbowCorrectionNotSupportedReason}");
                }
                // Runs whether or not the load was supported or succeeded, and records the log
                // span from the marked start to the current log length.
                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.ELBOW_LOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            catch (System.Exception ex)
            {
                var s = "Loading Elbow Correction Attributes";
                // Errors are logged and swallowed, so the command's task still completes normally.
                LogFile.LogError(function, s, ex, false, false);
            }
        }

        private Task OnSaveValues()
        {
            // Captured outside the lambda; inside it, GetCurrentMethod would name the lambda's
            // method instead.
            string function = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // The device read and the file write run on a pool thread, and the returned task
            // completes when they finish.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.ELBOW_SAVE);
                    if (resourceUtil.IsElbowCorrectionSupported(ApplicationService.DeviceDetails.FirmwareVersion, out var elbowCorrectionNotSupportedReason))
                    {
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                        // The output file name comes from the application service for the elbow
                        // export file type, the same file type that OnLoadValues reads back.
                        recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(ApplicationService.GetOutputFilename(Diagnostic.Common.Constants.FileTypeEnum.ELBOW_EXPORT_FILE), true, false, FileTypeEnum.ELBOW_EXPORT_FILE);
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    }
                    else
                    {
                        LogFile.LogWarning($"Elbow Correction Not Supported: {elbowCorrectionNotSupportedReason}");
                    }
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.ELBOW_SAVE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (System.Exception ex)
                {
                    var s = "Saving Elbow Activation Attributes";
                    LogFile.LogError(function, s, ex, false, false);
                }
            });
        }
    }
}
