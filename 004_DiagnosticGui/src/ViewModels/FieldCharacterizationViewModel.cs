/*
 * Provides four asynchronous commands that activate, deactivate, load and save field
 * characterization values for the connected device. Each handler first marks a log start location
 * for its DeviceOperation. It then asks resourceUtil whether the device firmware version supports
 * field characterization, and logs a warning with the returned message when it does not.
 * Activation and deactivation hand off to the transfer controller's Begin and Cancel, loading
 * writes attributes from the export file to the device, and saving reads device attributes into
 * that file. Load and save publish the connection state around their work and finish by exporting
 * a device event. Exceptions are logged, not rethrown.
 */
using DiagnosticGui.Service.Abstract;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using DiagnosticGui.Constants;
using LogFile = Diagnostic.Common.Logging.LogFile;
using ProtocolMsgType = Diagnostic.Common.Constants.ProtocolMsgType;

namespace DiagnosticGui.ViewModels
{
    public class FieldCharacterizationViewModel : NavigationViewModelBase
    {
        // Services
        private readonly IObserverNotifier<ApplicationStates> observerNotifier;

        private readonly IResourceUtil resourceUtil;
        private readonly IRecordOperationsService recordOperationsService;
        private readonly ICommunicationService communicationService;
        /// <summary>
        /// Runs activation through Begin and deactivation through Cancel; if it also implements
        /// IStateToggle&lt;bool&gt;, OnLoadValues switches it on after a successful load.
        /// </summary>
        private readonly ITransferController<FieldCharacterizationViewModel> transferController;

        public IApplicationService ApplicationService { get; }

        public ICommand SaveValuesCommand { get; }

        public ICommand LoadValuesCommand { get; }

        public ICommand ActivateCommand { get; }

        public ICommand DeactivateCommand { get; }

        public FieldCharacterizationViewModel(IApplicationService applicationService, 
            IResourceUtil resourceUtil, IRecordOperationsService recordOperationsService,
            ICommunicationService communicationService, 
            ITransferController<FieldCharacterizationViewModel> transferController)
        {
            this.resourceUtil = resourceUtil;
            this.recordOperationsService = recordOperationsService;
            this.communicationService = communicationService;
            this.transferController = transferController;

            ApplicationService = applicationService;

            // Load and save have no CanExecute condition, so they stay enabled whatever the
            // activation state is.
            SaveValuesCommand = new AsyncCommand(OnSaveValues);
            LoadValuesCommand = new AsyncCommand(OnLoadValues);
            // Activate is enabled only while IsActive is false and Deactivate only while it is
            // true. ObservesProperty re-evaluates both whenever IsActive changes, so exactly one
            // of the two can be executed at a time.
            ActivateCommand = new AsyncCommand(OnActivate, () => !ApplicationService.FieldCharacterizationDetails.IsActive,
                null).ObservesProperty(() => ApplicationService.FieldCharacterizationDetails.IsActive);
            DeactivateCommand = new AsyncCommand(OnDeactivate, () => ApplicationService.FieldCharacterizationDetails.IsActive, null).ObservesProperty(() => ApplicationService.FieldCharacterizationDetails.IsActive);

            // The application service must also implement IObserverNotifier<ApplicationStates>,
            // because an explicit cast throws InvalidCastException during construction if it does
            // not.
            observerNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
        }

        private async Task OnActivate()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            try
            {
                // Records where this operation's log entries begin, tagged with
                // FIELD_CHAR_ACTIVATE.
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.FIELD_CHAR_ACTIVATE);

                // The support check depends on the firmware version held in DeviceDetails, so it
                // reflects the device that is currently known; on failure, message explains why.
                if (resourceUtil.IsFieldCharacterizationSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string message))
                {
                    await transferController.Begin();
                }
                else
                {
                    LogFile.LogWarning("Field Characterization Activation Not Supported: " + message);
                }
            }
            catch (Exception exception)
            {
                string exceptionMessage = "Activating Field Characterization";
                // Any failure from the check or from Begin ends here, so the command's task still
                // completes normally.
                LogFile.LogError(function, exceptionMessage, exception, false, false);
            }
        }

        private async Task OnDeactivate()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.FIELD_CHAR_DEACTIVATE);

                if (resourceUtil.IsFieldCharacterizationSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string message))
                {
                    // Cancel on the same controller that Begin started stops the activation.
                    await transferController.Cancel();
                }
                else
                {
                    LogFile.LogWarning("Field Characterization Activation Not Supported " + message);
                }
            }
            catch (Exception exception)
            {
                string exceptionMessage = "Deactivating Field Characterization";
                LogFile.LogError(function, exceptionMessage, exception, false, false);
            }
        }

        private async Task OnLoadValues()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.FIELD_CHAR_LOAD);

                // Publishes CONNECTED or DISCONNECTED from the live connection before the write
                // begins, so observers match the link state before the load.
                observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                if (resourceUtil.IsFieldCharacterizationSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string message))
                {
                    // A false result reports FIELD_CHAR_LOAD_FAILED and skips the toggle, and the
                    // event export below still runs.
                    if (await recordOperationsService.WriteAllAttributesFromFileToDevice(FileTypeEnum.FIELDCHAR_EXPORT_FILE))
                    {
                        clsConfig.OutputFunction("FIELD_CHAR_LOAD_SUCCESS");

                        // if transfer router (meter diagnostic) will apply new values without activating
                        if (transferController is IStateToggle<bool> toggleStates)
                        {
                            // Reached only after a successful write, so the controller is never
                            // toggled on for values that did not reach the device.
                            await toggleStates.Toggle(true);
                        }
                    }
                    else
                    {
                        clsConfig.OutputFunction("FIELD_CHAR_LOAD_FAILED");
                    }
                }
                else
                {
                    LogFile.LogWarning(function, "Field Characterization Not Supported: " + message);
                }

                // Runs whether or not the feature is supported and exports the log span from the
                // recorded start location to the current log length, together with the global
                // device type and serial number.
                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.FIELD_CHAR_LOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                // Published again after the write, because the connection may have dropped during
                // it.
                observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            catch (Exception exception)
            {
                string exceptionMessage = "Loading Field Characterization Attributes";
                LogFile.LogError(function, exceptionMessage, exception, false, false, false);
            }
        }

        private Task OnSaveValues()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            // Wraps the synchronous read-and-export in a task started with Task.Factory.StartNew
            // and returns that task to the command, so it completes only after the export and
            // event logging finish.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.FIELD_CHAR_SAVE);

                    if (resourceUtil.IsFieldCharacterizationSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string message))
                    {
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                        // Writes to the file name that the application service builds for
                        // FIELDCHAR_EXPORT_FILE, the same file type OnLoadValues later reads back
                        // to the device.
                        recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(ApplicationService.GetOutputFilename(FileTypeEnum.FIELDCHAR_EXPORT_FILE), true, false, FileTypeEnum.FIELDCHAR_EXPORT_FILE, false);
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    }
                    else
                    {
                        LogFile.LogWarning(function, "Field Characterization Not Supported: " + message);
                    }

                    // As in OnLoadValues, this event export runs for both the supported and the
                    // unsupported path.
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.FIELD_CHAR_SAVE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (Exception exception)
                {
                    string exceptionMessage = "Saving Field Characterization Attributes";
                    // Because the catch is inside the task body, exceptions are logged and the
                    // returned task never faults.
                    LogFile.LogError(function, exceptionMessage, exception, false, false, false);
                }
            });
        }
    }
}
