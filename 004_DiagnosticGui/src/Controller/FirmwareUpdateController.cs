/*
 * Runs an encrypted firmware update of a connected device's bootloader on a background task, and
 * lets the operator pause or cancel it from other tasks. Begin checks the selected file and the
 * device, then creates a clsSendFirmwareStateMachine. On each pass it logs the current state, does
 * that state's attribute reads or writes through the data service, and calls ProcessFirmwareState,
 * until the machine reports NONE. Each read or write result is stored on the state machine object,
 * and the final outcome is exported as a device event. Pause, Cancel and the disconnect callback
 * Update reach the running loop only through the FirmwareDetails flags on the application service.
 */
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using static Diagnostic.Common.States.clsStateMachines;
using DiagnosticGui.Constants;
using DiagnosticGui.Events;
using DiagnosticGui.Events.EventArgs;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using System.Reflection;

using System.Threading.Tasks;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// The controller keeps no per-update values of its own beyond its services and handlers. The
    /// flags that the public operations share live on applicationService.FirmwareDetails, and every
    /// per-update value lives on the state machine object that Begin creates, so each Begin call
    /// starts from a fresh machine.
    /// </summary>
    public class FirmwareUpdateController : ITransferController<FirmwareViewModel>, IActivityNotifier, INotified<ApplicationStates>
    {
        #region Property

        /// <summary>
        /// Supplies the firmware file path, the device's reported firmware version and the
        /// FirmwareDetails flags (UpdateActive, UpdatePaused, UpdateCanceled, ForceNoLogging).
        /// Begin, Pause, Cancel and Update read and write these flags from different tasks.
        /// </summary>
        private readonly IApplicationService applicationService;

        /// <summary>
        /// Used here only to read Communication.IsConnected, which picks CONNECTED or DISCONNECTED
        /// for every applicationNotifier.Notify call in this class.
        /// </summary>
        private readonly ICommunicationService communicationService;

        /// <summary>
        /// Performs every attribute read and write against the device. Each call reports a
        /// ProtocolMsgType through its out parameter, and the state handlers copy that value into
        /// FirmwareActionResponse.
        /// </summary>
        private readonly IDataService dataService;

        /// <summary>
        /// Carries the LedStateChangedEvent publications that switch the firmware LEDs on, or to an
        /// error state, as the update passes its stages.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// The same object as applicationService, reached through a cast in the constructor. It
        /// broadcasts application states and also delivers them back to Update.
        /// </summary>
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;

        /// <summary>
        /// Raised with true when the machine is in INITIALIZATION and with false in CLEAN_UP. Every
        /// call uses ?.Invoke, so leaving it unset is allowed.
        /// </summary>
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }

        /// <summary>
        /// Raised on every pass through LOC_LOOP_CHECK_PAGE_FULL with a whole percentage from 0 to
        /// 100.
        /// </summary>
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Shows the yes/no confirmation that Cancel needs before it sets UpdateCanceled.
        /// </summary>
        private readonly IUserMessageService userMessageService;

        /// <summary>
        /// All services arrive by injection. applicationService must also implement
        /// IObserverNotifier&lt;ApplicationStates&gt;; otherwise the cast below throws
        /// InvalidCastException and no controller is created.
        /// </summary>
        public FirmwareUpdateController(IApplicationService applicationService,
            ICommunicationService communicationService,
            IDataService dataService,
            IEventAggregator eventAggregator, IUserMessageService userMessageService)
        {
            this.applicationService = applicationService;
            this.communicationService = communicationService;
            this.dataService = dataService;
            this.eventAggregator = eventAggregator;
            this.userMessageService = userMessageService;
            applicationNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
            // Subscribing here means that a DISCONNECTED state delivered to Update while an update
            // is active starts Cancel.
            applicationNotifier.Subscribe(this);
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns at once with a task that runs the whole update. Exceptions from the checks, the
        /// state machine and the export are caught and logged inside the task. After the retry
        /// loop, FirmwareDetails.Off and a fresh state notification always follow.
        /// </summary>
        public Task Begin()
        {
            // The name is taken outside the lambda. Inside the lambda, GetCurrentMethod would name
            // the lambda's own method rather than Begin, and every log line and device event here
            // uses this name.
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                // Marks where in the log this update's device event starts. The mark is made again
                // just before the state machine is created, so the last mark follows the final
                // round of file and bootloader checks.
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.BOOTLOADER_UPDATE_VALID);

                // Set before the first notification, so listeners see an update in progress. The
                // UpdateActive guards in Pause, Cancel and Update also see it.
                applicationService.FirmwareDetails.UpdateActive = true;
                // Listeners are told the connection state again so that they pick up the
                // UpdateActive change. The state itself depends only on IsConnected.
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                // The loop normally runs once, because every path ends in a break, including the
                // unconditional break after the try/catch. The one exception is the continue taken
                // when the operator asks to look for the bootloader again; that repeats every
                // check from the file test on.
                while (true)
                {
                    try
                    {
                        // A missing or invalid file ends the attempt before any device traffic.
                        // The loop is left, so only the Off and notify steps below still run.
                        if (!clsConfig.IsFileValid(applicationService.FirmwareEncryptedFileDetails.FilePath))
                        {
                            LogFile.LogWarning(function, "Firmware File Invalid: " + applicationService.FirmwareEncryptedFileDetails.FilePath, false, false);
                            break;
                        }

                        if (!clsConfig.IsFileValid(applicationService.FirmwareEncryptedFileDetails.FilePath))
                        {
                            LogFile.LogWarning(function, "Firmware File Invalid: " + applicationService.FirmwareEncryptedFileDetails.FilePath + ", Cancelled.", false, false);
                            break;
                        }

                        // When the device does not answer as a bootloader, authorizeSelection
                        // carries the operator's choice. True restarts the outer loop and repeats
                        // all checks; false ends the update without creating a state machine.
                        if (!clsConfig.IsDeviceBootLoader(clsGlobals.DeviceType, out bool authorizeSelection))
                        {
                            if (authorizeSelection)
                            {
                                LogFile.LogWarning(function, "operator chose to look for Bootloader again...", false, false);
                                continue;
                            }

                            LogFile.LogWarning(function, "operator cancelled.", false, false);
                            break;
                        }

                        // The version tested is the one already held in DeviceDetails; it is not
                        // read again here. An unsupported version ends the update with the same
                        // log text as an operator cancel.
                        if (!clsConfig.IsBootLoaderFirmwareVersionSupported(applicationService.DeviceDetails.FirmwareVersion))
                        {
                            LogFile.LogWarning(function, "operator cancelled.", false, false);
                            break;
                        }

                        // The start location is marked again here, so the exported event's log
                        // span begins after the last successful round of checks.
                        DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.BOOTLOADER_UPDATE_VALID);

                        // A new machine is built for each attempt from the current path, so no
                        // packet numbers, sizes or CRC data carry over from an earlier update.
                        var cFirmware = new clsSendFirmwareStateMachine(applicationService.FirmwareEncryptedFileDetails.FilePath);

                        // Starts the machine. The loop below exits only when FirmwareMachineState
                        // reaches NONE, so the machine itself must lead every path, including
                        // errors and cancels, to NONE.
                        cFirmware.BeginFirmwareUpdate();

                        // The state machine is driven one state per pass until it reaches
                        // NONE. While the update is paused, the loop only sleeps and
                        // does not advance.
                        while (cFirmware.FirmwareMachineState != BootLoaderUpdateState.NONE)
                        {
                            // Pause is tested before cancel, so a cancel requested while paused is
                            // not seen until the pause is cleared. Cancel clears it by calling
                            // Pause before it shows its dialog.
                            if (applicationService.FirmwareDetails.UpdatePaused)
                            {
                                // While paused, each pass only waits. No attribute traffic happens
                                // and the state does not change, so the device sits at whatever
                                // step it had reached.
                                clsConfig.Wait(1);
                            }
                            else if (applicationService.FirmwareDetails.UpdateCanceled)
                            {
                                // Hands the cancel to the state machine, and then
                                // FirmwareDetails.Off is called. Later passes reach the else
                                // branch only when neither UpdatePaused nor UpdateCanceled reads
                                // true.
                                cFirmware.OperatorCancelingFirmwareUpdate();
                                applicationService.FirmwareDetails.Off();
                            }
                            else
                            {
                                // The order matters. The state is logged, its device reads and
                                // writes are done and their results stored on the machine, and
                                // only then is ProcessFirmwareState called, with those results
                                // already in place.
                                this.OutputFirmwareState(cFirmware);

                                this.ProcessFirmwareStateVariables(cFirmware);

                                cFirmware.ProcessFirmwareState();
                            }
                        }

                        // The outcome is taken from DeviceEventUpdateResult, which the
                        // LOCAL_APP_BURN_COMPLETE, ERROR_CANCELLING_UPDATE and OPERATOR_CANCELLING_UPDATE states set. Any
                        // other value is exported as a failure.
                        switch (cFirmware.DeviceEventUpdateResult)
                        {
                            case BootloaderUpdateResult.VALID:
                                // Each export passes the device type, the serial number and the
                                // log span from clsGlobals.DeviceEventStartLogLocation to the
                                // log's current length.
                                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.BOOTLOADER_UPDATE_VALID, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                                break;
                            case BootloaderUpdateResult.CANCELLED:
                                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.BOOTLOADER_UPDATE_CANCEL, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                                break;
                            // ERROR_CANCELLING_UPDATE sets BootloaderUpdateResult.ERROR, which has
                            // no case of its own. It falls to this default, so errors and unknown
                            // outcomes are both exported as BOOTLOADER_UPDATE_ERROR.
                            case BootloaderUpdateResult.UNKNOWN:
                            default:
                                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.BOOTLOADER_UPDATE_ERROR, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the checks, the state machine or the export ends the
                        // attempt here. The break below still runs, so an exception never leads to
                        // a retry.
                        var tempString = "Error Sending Firmware File " + applicationService.FirmwareEncryptedFileDetails.FilePath;
                        LogFile.LogError(function, tempString, ex, false, false, false);
                    }

                    break;
                }

                // Reached after every exit from the loop, whether the update finished, was
                // refused, was cancelled or threw. The details are switched off and listeners get
                // a fresh connection state in each case.
                applicationService.FirmwareDetails.Off();
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            });
        }

        /// <summary>
        /// Toggles the paused flag that Begin's inner loop polls, so the same method both pauses
        /// and resumes. With no active update it only logs a warning and changes nothing.
        /// </summary>
        public Task Pause()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            clsConfig.OutputFunction(function, false);

            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The guard checks UpdateActive, which Begin sets before it starts and clears
                    // through FirmwareDetails.Off when it ends.
                    if (!applicationService.FirmwareDetails.UpdateActive)
                    {
                        LogFile.LogWarning(function, "This is a bug and can safely be ignored; the button 'buttonFirmwareUpdatePauseBurn' was enabled when it should not have been.", false, false);
                    }
                    else
                    {
                        // The banner is chosen from the flag's value before the toggle below:
                        // false logs a pause and true logs a resume. The two banners bracket the
                        // paused stretch in the log with matching separator lines.
                        if (!applicationService.FirmwareDetails.UpdatePaused)
                        {
                            LogFile.LogInfo("", false, false);
                            LogFile.LogInfo("==============================================================", false, false);
                            LogFile.LogInfo("*** PAUSE DOWNLOAD ***", false, false);
                            LogFile.LogInfo("DOWNLOAD PAUSED AT " + DateTime.Now.ToString(), false, false);
                            LogFile.LogInfo("", false, false);
                        }
                        else
                        {
                            LogFile.LogInfo("", false, false);
                            LogFile.LogInfo("*** RESUME DOWNLOAD ***", false, false);
                            LogFile.LogInfo("DOWNLOAD RESUMED AT " + DateTime.Now.ToString(), false, false);
                            LogFile.LogInfo("==============================================================", false, false);
                            LogFile.LogInfo("", false, false);
                        }

                        // Flipped after the banner is logged. While the flag is true, Begin's loop
                        // waits without advancing the machine. Listeners are then notified so that
                        // they can show the new mode.
                        applicationService.FirmwareDetails.UpdatePaused = !applicationService.FirmwareDetails.UpdatePaused;
                        applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                        // This short wait runs on the Pause task only and does not hold up the
                        // update task.
                        clsConfig.Wait(1);
                    }
                }
                catch (Exception ex)
                {
                    var tempString = "Pausing/Resuming Firmware Update";
                    LogFile.LogError(function, tempString, ex, true, false, false);
                }
            });
        }

        /// <summary>
        /// Asks the operator to confirm and, on Yes, sets UpdateCanceled for Begin's loop to act
        /// on. The lambda is async, so StartNew wraps its task. The task returned here completes
        /// when the lambda first awaits or finishes. When no pause is pending nothing is awaited,
        /// and that task covers the whole cancel.
        /// </summary>
        public Task Cancel()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            clsConfig.OutputFunction(function, false);

            return Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Without an active update, nothing is logged as a cancel, no dialog is shown
                    // and no flag changes.
                    if (!applicationService.FirmwareDetails.UpdateActive)
                    {
                        LogFile.LogInfo("This is a bug and can safely be ignored; the button 'buttonFirmwareUpdateCancelBurn' was enabled when it should not have been.", false, false);
                        return;
                    }

                    // A paused loop never checks UpdateCanceled, so the pause is toggled off
                    // first. Awaiting Pause's task makes the resume complete before the dialog
                    // appears.
                    if (applicationService.FirmwareDetails.UpdatePaused)
                    {
                        await this.Pause();
                    }

                    LogFile.LogInfo("", false, false);
                    LogFile.LogInfo("==============================================================", false, false);
                    LogFile.LogInfo("<<< CANCEL DOWNLOAD >>>", false, false);
                    LogFile.LogInfo("DOWNLOAD CANCEL REQUESTED AT " + DateTime.Now.ToString(), false, false);
                    LogFile.LogInfo("", false, false);

                    // The message call gets a title and true as its last argument. Its Result is
                    // compared with ButtonResult.Yes, so any other result keeps the download
                    // going.
                    var operatorResponse = this.userMessageService.ShowAndLogMessage("This will cancel the Firmware Update already in progress."
                        + Environment.NewLine + Environment.NewLine
                        + "Are you sure you want to Cancel?"
                        + Environment.NewLine + Environment.NewLine
                        + "Select YES to Cancel, NO to Continue the download.", "Cancel Firmware Download?", true);

                    // Only Yes sets the cancel flag. The other branch logs the choice and leaves
                    // every flag as it was, so the update resumes at the state where it stopped.
                    if (operatorResponse.Result == ButtonResult.Yes)
                    {
                        LogFile.LogWarning("", false, false);
                        LogFile.LogWarning("Operator chose to CANCEL the firmware download..", false, false);
                        LogFile.LogWarning("DOWNLOAD CANCELLED AT " + DateTime.Now.ToString(), false, false);
                        LogFile.LogWarning("==============================================================", false, false);

                        // Only sets the flag. Begin's loop moves the machine onto its cancel path
                        // on its next unpaused pass. Cancel steps 2 to 4 are logged by
                        // ProcessFirmwareStateVariables as the machine passes its cancel states.
                        applicationService.FirmwareDetails.UpdateCanceled = true;
                        LogFile.LogWarning("Cancel, Step 1/4 ..", false, false);
                    }
                    else
                    {
                        LogFile.LogInfo("", false, false);
                        LogFile.LogInfo("Operator chose NOT to cancel the firmware download, continuing download.", false, false);
                        LogFile.LogInfo("=========================================================================", false, false);
                        LogFile.LogInfo("", false, false);
                    }

                    // This short wait runs on the Cancel task whichever way the operator answered.
                    clsConfig.Wait(1);
                }
                catch (Exception ex)
                {
                    var tempString = "Cancelling Firmware Update";
                    LogFile.LogError(function, tempString, ex, true, false, false);
                }
            });
        }

        /// <summary>
        /// This controller does not support resetting a transfer; callers that use it through
        /// ITransferController get NotSupportedException.
        /// </summary>
        public Task Reset() => throw new NotSupportedException();

        /// <summary>
        /// On each pass, logs a blank line and the current state name, except for the per-packet
        /// and per-page states listed. Those states repeat once for every packet or page and would
        /// flood the log, so they log their own lines only when needed.
        /// </summary>
        private void OutputFirmwareState(clsSendFirmwareStateMachine cFirmware)
        {
            // A state added to this list stops appearing in the per-pass state log. A state
            // removed from it is logged on every pass through it.
            if ((cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_APP_PROCESS_APP_STATISTICS) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOCAL_LOOP) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_LOOP_SEND_PACKET) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOCAL_PAGE_BURN) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_LOOP_CHECK_PAGE_FULL) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE) || (cFirmware.FirmwareMachineState == BootLoaderUpdateState.LOC_PAGE_BURN_PAGE_BURN_WAIT))
            {
                // last line(s) logged by called routines if necessary
            }
            else
            {
                LogFile.LogInfo(" ", false, false);
                LogFile.LogInfo("State: " + cFirmware.FirmwareMachineState.ToString(), false, false);

                // The short wait runs on the update task after each logged state, so it slows only
                // the states that are logged.
                clsConfig.Wait(1);
            }
        }

        /// <summary>
        /// Performs the device side of the current state, once per call, and leaves the results on
        /// cFirmware: FirmwareActionResponse from each read or write, FirmwareStatusResponse from
        /// status reads, and sizes, delays, file bytes and CRC data for later states. It never
        /// changes FirmwareMachineState itself. Most cases set LogFile.ForceLogFileOnly to true
        /// around their work and restore the saved value before breaking.
        /// </summary>
        private void ProcessFirmwareStateVariables(clsSendFirmwareStateMachine cFirmware)
        {
            string function = MethodBase.GetCurrentMethod().Name;

            clsDataContainer fieldData;
            // sendResponse, field, message and the byte buffer start fresh on each call. Any value
            // that a later state needs must therefore be stored on cFirmware, not in these locals.
            ProtocolMsgType sendResponse = 0;
            string field = "";
            string message = "";
            byte[] bytearrayMessage = new byte[0];
            string tempDisplayString = string.Empty;

            ushort number;
            // Holds the logging flag saved by whichever case runs, either ForceLogFileOnly or
            // ForceNoLogging, so that the case can put it back before it breaks.
            bool boolpreviousState = false;

            var df = new DataField(field);

            switch (cFirmware.FirmwareMachineState)
            {
                case BootLoaderUpdateState.INITIALIZATION:
                    // Pairs with ActivityHandler(false) in CLEAN_UP, so listeners see the activity
                    // start when the machine first runs.
                    this.ActivityHandler?.Invoke(this, new ActivityArgs(true));

                    this.applicationNotifier.Notify(this.communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    break;

                case BootLoaderUpdateState.CONNECT_WRITE_TO_CONFIRM_TARGET:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // Reads the target device type and writes the same value back as decimal text;
                    // for example, a read of 7 is written as "7". FirmwareActionResponse ends up
                    // holding the failed read's response, or else the write's.
                    field = "fwuTargetDeviceType";
                    df = new DataField(field);
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // The Uint8type value widens into the ushort without loss, and ToString
                        // gives its decimal text for the write.
                        number = fieldData.Uint8type;
                        message = number.ToString();
                        if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                        {
                            cFirmware.FirmwareActionResponse = sendResponse;
                            LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                        }
                        else
                        {
                            cFirmware.FirmwareActionResponse = sendResponse;
                        }
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.CONNECT_REQUEST_TARGET_WRITE_STATUS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // Enum.TryParse on numeric text such as "5" succeeds and yields
                        // (BootLoaderStatus)5, even when no member has that value. If the parse
                        // fails, temp stays at its default. The other status reads below parse the
                        // same way.
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.CONNECT_REQUEST_TARGET_APPLICATION_VERSION:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuApplicationFirmwareVersion";

                    // The version is cleared first, so a failed read leaves an empty version
                    // rather than one from an earlier update. A failed read here is only logged,
                    // with the note that it is ignored.
                    cFirmware.FirmwareExistingApplicationFirmwareVersion = "";
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Confirm Existing Application Firmware Version (" + field + ") ... Ignoring,  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareExistingApplicationFirmwareVersion = fieldData.FirmwareVersionString();

                        // The raw version bytes are compared with the bytes parsed from the hex
                        // text "FFFFFF". A match is logged as an uninitialized version, and
                        // anything else as the version being replaced.
                        if (clsConfig.ByteArraysCompare(fieldData.Bytearray, clsConfig.StringOf2ByteHexCharsToByteArrayFastest("FFFFFF")))
                        {
                            LogFile.LogWarning(function, "Existing Firmware Version is uninitialized: " + fieldData.FirmwareVersionString(), false, false);
                        }
                        else
                        {
                            LogFile.LogWarning(function, "Replacing Existing Application Firmware Version: " + fieldData.FirmwareVersionString(), false, false);
                        }
                    }

                    // Set once, after both branches, rather than inside each branch as the other
                    // states do. Either way, the machine sees the read's response.
                    cFirmware.FirmwareActionResponse = sendResponse;

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_SEND_DOWNLOAD_CMD:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuAction";
                    // Writes 1 to fwuAction in this state. The same attribute is given 8, 4, 5, 6,
                    // 9 and 3 in the erase, page-burn, CRC-check, burn, verify and cancel-send
                    // states.
                    message = 1.ToString();
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_READ_PAGE_SIZE:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // 2 byte read-only address, # of bytes bootloader will burn to flash at once, must be multiple of packetsize
                    field = "fwuPageBurnSize";
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        // The response is stored before the size, so the machine sees both
                        // together when ProcessFirmwareState runs next.
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // The page burn size must be a nonzero multiple of the packet size.
                        // LOC_APP_PROCESS_APP_STATISTICS checks the file length against it.
                        cFirmware.FirmwarePageBurnSize_bytes = fieldData.Uint16type;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_LOAD_ENCRYPTED_FILE:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // LoadEncryptedFile fills the CRC, IV, key and payload arrays on cFirmware.
                    // Its result is stored in FirmwareEncryptedFileValid and also picks which LED
                    // event is published.
                    cFirmware.FirmwareEncryptedFileValid = LoadEncryptedFile(cFirmware);

                    if (cFirmware.FirmwareEncryptedFileValid)
                    {
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.LOAD_ENCRYPTED_FIRMWARE, FirmwareLedState.ON));
                    }
                    else
                    {
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_PROCESS_APP_STATISTICS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // Cleared first, so each failed check below leaves it false. It is set true
                    // only at the end of this case, after every check has passed.
                    cFirmware.FirmwareFileInitializeSuccessful = false;

                    // The payload length comes from the bytes loaded in LOC_APP_LOAD_ENCRYPTED_FILE, not
                    // from the file on disk, which also holds the header, CRC, IV and key.
                    clsConfig.GetFileinfoForPath(cFirmware.FirmwareEncryptedFile);

                    // For example, a 65,694-byte file with CRC, IV and key lengths of 2, 16 and
                    // 128 gives 65,694 − (12 + 2 + 16 + 128) = 65,536 payload bytes here.
                    cFirmware.FirmwareBytesFile = cFirmware.baFirmwareEncryptedAllBytes.Length;

                    // Restored before the checks, because each failing check breaks out of the
                    // switch straight away and would otherwise skip the restore.
                    LogFile.ForceLogFileOnly = boolpreviousState;

                    // The zero checks come before the modulo tests below, which would otherwise
                    // divide by zero. Both sizes must already be stored on the machine; the page
                    // size comes from LOC_APP_READ_PAGE_SIZE.
                    if (cFirmware.FirmwarePacketSize_bytes == 0)
                    {
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ":", false, false);
                        LogFile.LogWarning(function, "ERROR: BOOTLOADER PACKET SIZE = 0, CANNOT CONTINUE", false, false);
                        LogFile.LogWarning(function, "ERROR PROCESSING FIRMWARE FILE, SEE ABOVE ##############################################################", false, false);
                        break;
                    }

                    if (cFirmware.FirmwarePageBurnSize_bytes == 0)
                    {
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ":", false, false);
                        LogFile.LogWarning(function, "ERROR: BOOTLOADER PAGE BURN SIZE = 0, CANNOT CONTINUE", false, false);
                        LogFile.LogWarning(function, "ERROR PROCESSING FIRMWARE FILE, SEE ABOVE ##############################################################", false, false);
                        break;
                    }

                    // For example, 65,536 bytes with 32-byte packets and 512-byte pages passes
                    // both tests. A 65,540-byte payload fails here, because 65,540 % 32 is 4.
                    if ((cFirmware.FirmwareBytesFile % cFirmware.FirmwarePacketSize_bytes) > 0)
                    {
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ":", false, false);
                        LogFile.LogWarning(function, "ERROR: FILE SIZE NOT MULTIPLE OF BOOTLOADER PACKET SIZE, CANNOT CONTINUE", false, false);
                        LogFile.LogWarning(function, "ERROR PROCESSING FIRMWARE FILE, SEE ABOVE ##############################################################", false, false);
                        break;
                    }

                    if ((cFirmware.FirmwareBytesFile % cFirmware.FirmwarePageBurnSize_bytes) > 0)
                    {
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ":", false, false);
                        LogFile.LogWarning(function, "ERROR: FILE SIZE NOT MULTIPLE OF PAGE BURN SIZE, CANNOT CONTINUE", false, false);
                        LogFile.LogWarning(function, "ERROR PROCESSING FIRMWARE FILE, SEE ABOVE ##############################################################", false, false);
                        break;
                    }

                    // Integer division is exact here because both modulo tests passed: 65,536 / 32
                    // gives 2,048 packets and 65,536 / 512 gives 128 pages.
                    cFirmware.FirmwarePacketsFile = cFirmware.FirmwareBytesFile / cFirmware.FirmwarePacketSize_bytes;

                    cFirmware.FirmwarePagesFile = cFirmware.FirmwareBytesFile / cFirmware.FirmwarePageBurnSize_bytes;

                    // The decimal divisor keeps the fraction; 65,536 bytes gives 1,310.72. Files
                    // of fewer than 50 packets use 1 instead.
                    cFirmware.FirmwarePacketProgressChunk = cFirmware.FirmwareBytesFile / 50m;

                    if (cFirmware.FirmwarePacketsFile < 50)
                    {
                        cFirmware.FirmwarePacketProgressChunk = 1;
                    }

                    // The summary block is logged only after every check passes, so it appears
                    // only for a file that can be sent.
                    boolpreviousState = LogFile.ForceLogFileOnly;

                    LogFile.ForceLogFileOnly = true;

                    LogFile.LogInfo(clsConfig.PadLead("Encrypted Padded File", 30) + cFirmware.FirmwareEncryptedFile, false, false);
                    LogFile.LogInfo(clsConfig.PadLead("RSA-Encrypted AES Key", 30) + clsConfig.ByteArrayToHexForDisplay(cFirmware.FirmwareRSAEncryptedAESKey), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("AES IV", 30) + clsConfig.ByteArrayToHexForDisplay(cFirmware.FirmwareAESIV), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Decrypted Padded CRC", 30) + clsConfig.ByteArrayToHexForDisplay(cFirmware.baFirmwarePaddedFileCRC), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Bootloader Message Packet Size (bytes)", 30) + cFirmware.FirmwarePacketSize_bytes.ToString(), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Bootloader Burn/Decrypt Page Size (bytes)", 30) + cFirmware.FirmwarePageBurnSize_bytes.ToString(), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Firmware File Length (bytes)", 30) + cFirmware.FirmwareBytesFile.ToString(), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Firmware File Packets", 30) + cFirmware.FirmwarePacketsFile.ToString(), false, false);
                    LogFile.LogInfo(clsConfig.PadLead("Firmware File Pages", 30) + cFirmware.FirmwarePagesFile.ToString(), false, false);

                    LogFile.ForceLogFileOnly = boolpreviousState;

                    // Reached only when every check above passed; any failed check breaks out of
                    // the switch before this point.
                    cFirmware.FirmwareFileInitializeSuccessful = true;
                    break;

                case BootLoaderUpdateState.LOC_APP_SEND_TOTAL_PACKETS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // Number of bytes in firmware file broken up into 32 bytes packets
                    field = "fwuNumberPackets";
                    // Sends the packet count from LOC_APP_PROCESS_APP_STATISTICS as decimal text,
                    // for example "2048".
                    message = cFirmware.FirmwarePacketsFile.ToString();
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, false, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);

                        // On failure the current LED shows an error. On success the current LED
                        // and the initialize-burn LED are both switched on.
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;

                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ON));
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.INITIALIZE_ENCRYPTED_BURN, FirmwareLedState.ON));
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_READ_FLASH_ERASE_ACTION_8_DELAY:

                    // 2-byte read-only address, milliseconds bootloader firmware waits before calculating local crc after erasing flash
                    field = "fwuFlashEraseDelay";
                    // The three delay and timeout reads leave ForceLogFileOnly unchanged and log
                    // the value they read. Each value is a ushort, so it ranges from 0 to 65,535.
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // Used later as the wait in LOC_APP_ERASE_DO_DELAY.
                        cFirmware.FirmwareFlashEraseDelay_ms = fieldData.Uint16type;
                        LogFile.LogInfo(function, field + ": " + cFirmware.FirmwareFlashEraseDelay_ms.ToString() + " ms", false, false);
                    }
                    break;

                case BootLoaderUpdateState.LOC_APP_READ_CALC_TEMPAREA_CRC_ACTION_5_TIMEOUT:

                    // 2-byte read-only address, milliseconds bootloader waits to calc temp crc for page
                    field = "fwuTempCalcCRCTimeout";
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // Within this method, the value is only logged, in
                        // LOCAL_APP_SEND_CHECK_APP_CRC.
                        cFirmware.FirmwareCalcTempCRCTimeout_ms = fieldData.Uint16type;
                        LogFile.LogInfo(function, field + ": " + cFirmware.FirmwareCalcTempCRCTimeout_ms.ToString() + " ms", false, false);
                    }
                    break;

                case BootLoaderUpdateState.LOC_APP_READ_APP_FULL_BURN_PROCESS_ACTION_6_DELAY:

                    // 2-byte read-only address, milliseconds bootloader waits for full app burn process, should be >= 1000 ms
                    field = "fwuAppBurnDelay";
                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        // Used later as the wait in LOCAL_APP_BURN_POST_SEND_DO_DELAY.
                        cFirmware.FirmwareFullAppBurnProcessDelay_ms = fieldData.Uint16type;
                        LogFile.LogInfo(function, field + ": " + cFirmware.FirmwareFullAppBurnProcessDelay_ms.ToString() + " ms", false, false);
                    }
                    break;

                case BootLoaderUpdateState.LOC_APP_ERASE_SEND:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuAction";
                    message = 8.ToString();
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_ERASE_DO_DELAY:
                    LogFile.LogInfo(function, "Waiting, FirmwareFlashEraseDelay_ms = " + cFirmware.FirmwareFlashEraseDelay_ms.ToString(), false, false);

                    // Blocks the update task for the delay read from fwuFlashEraseDelay. If that
                    // read failed, the field keeps whatever value it held before.
                    clsConfig.Wait(cFirmware.FirmwareFlashEraseDelay_ms);

                    break;

                case BootLoaderUpdateState.LOC_APP_ERASE_CHECK_STATUS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_KEY:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // Only RSAEncryptedAESKeySendSuccess records the outcome here.
                    // FirmwareActionResponse keeps the previous state's value, because
                    // SendRSAEncryptedAESKey uses its own response variable.
                    cFirmware.RSAEncryptedAESKeySendSuccess = SendRSAEncryptedAESKey(ref cFirmware);

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_IV:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuAESEncryptionIV";
                    df = new DataField(field);

                    // The IV is sent from a copy, so the write call never receives the array
                    // stored on the machine.
                    bytearrayMessage = new byte[cFirmware.FirmwareAESIV.Length];

                    cFirmware.FirmwareAESIV.CopyTo(bytearrayMessage, 0);

                    if (!dataService.WriteAttribute(df, bytearrayMessage, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, clsConfig.PadLead("State", 30) + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write AES Encryption IV '" + field + "' = " + (bytearrayMessage.Length).ToString() + "bytes,  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                        LogFile.LogWarning(function, clsConfig.PadLead("AES IV", 30) + clsConfig.ByteArrayToHexForDisplay(cFirmware.FirmwareAESIV), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOC_LOOP_SEND_PACKET:
                    field = "fwuDataPacket";
                    df = new DataField(field);

                    // Packet and page-burn states run once for every packet or page. When
                    // FirmwareDetails.ForceNoLogging is set, they switch LogFile.ForceNoLogging on
                    // for their work and restore the saved value afterwards.
                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        boolpreviousState = LogFile.ForceNoLogging;
                        LogFile.ForceNoLogging = true;
                    }

                    // Cuts out packet number FirmwareLastPacketNumber, FirmwarePacketSize_bytes
                    // long, from the payload loaded in LOC_APP_LOAD_ENCRYPTED_FILE. The packet
                    // number comes from the state machine.
                    bytearrayMessage = clsConfig.GetPacketFromByteArray(cFirmware.baFirmwareEncryptedAllBytes, cFirmware.FirmwareLastPacketNumber, cFirmware.FirmwarePacketSize_bytes);

                    // Only packets near either end are logged in hex. With 1,000 packets, numbers
                    // up to 32 are logged, and numbers from 967 on are logged because 967 + 33 =
                    // 1,000.
                    if ((cFirmware.FirmwareLastPacketNumber <= 32) || ((cFirmware.FirmwareLastPacketNumber + 33) >= cFirmware.FirmwarePacketsFile))
                    {
                        LogFile.LogInfo(function, "Packet #" + cFirmware.FirmwareLastPacketNumber.ToString() + ": " + clsConfig.ByteArrayToHexForDisplay(bytearrayMessage), false, false);
                    }

                    if (!dataService.WriteAttribute(df, bytearrayMessage, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write packet '" + field + "' = " + (bytearrayMessage.Length).ToString() + "bytes,  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                        LogFile.LogWarning(function, "Packet = " + clsConfig.ByteArrayToHexForDisplay(bytearrayMessage), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        LogFile.ForceNoLogging = boolpreviousState;
                    }

                    break;

                case BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN:
                    field = "fwuAction";
                    message = 4.ToString();
                    df = new DataField(field);
                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        boolpreviousState = LogFile.ForceNoLogging;
                        LogFile.ForceNoLogging = true;
                    }
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        LogFile.ForceNoLogging = boolpreviousState;
                    }
                    break;

                case BootLoaderUpdateState.LOC_LOOP_CHECK_PAGE_FULL:
                    // Progress is taken from packet numbers, not bytes. For example, packet 123 of
                    // 1,000 gives 0.123, which becomes floor(12.3) = 12 percent.
                    decimal ourTempPercentDone = cFirmware.FirmwareLastPacketNumber / (decimal)cFirmware.FirmwarePacketsFile;
                    ourTempPercentDone = Math.Floor(ourTempPercentDone * 100);
                    // The last packet, such as 999 of 1,000, is forced to 100 percent, and its
                    // number is stored in FirmwarePacketLastProgress.
                    if ((cFirmware.FirmwareLastPacketNumber + 1) >= cFirmware.FirmwarePacketsFile)
                    {
                        ourTempPercentDone = 100;
                        cFirmware.FirmwarePacketLastProgress = cFirmware.FirmwareLastPacketNumber;
                    }

                    // A line is logged whenever the floored percentage is a multiple of 5. With
                    // 1,000 packets, each of packets 150 to 159 logs 15%.
                    if (((int)ourTempPercentDone % 5) == 0)
                    {
                        LogFile.LogInfo("Uploading Firmware: " + ourTempPercentDone.ToString("0") + "%", false, false);
                    }

                    // The handler is raised on every pass, so listeners get one progress call per
                    // packet checked.
                    this.ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs("Updating firmware", (int)ourTempPercentDone, null));
                    break;

                case BootLoaderUpdateState.LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS:
                    // read status
                    field = "fwuStatus";

                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        boolpreviousState = LogFile.ForceNoLogging;
                        LogFile.ForceNoLogging = true;
                    }

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    if (applicationService.FirmwareDetails.ForceNoLogging)
                    {
                        LogFile.ForceNoLogging = boolpreviousState;
                    }
                    break;

                case BootLoaderUpdateState.LOCAL_APPLICATION_BURN_BEGIN_BURN_PROCESS:

                    // Switches on the LED for processing firmware packets when the application
                    // burn process begins.
                    this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.PROCESS_FIRMWARE_PACKETS, FirmwareLedState.ON));

                    break;

                case BootLoaderUpdateState.LOCAL_APP_SEND_CRC:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    if (!cFirmware.boolFirmwarePaddedUnencryptedCRCLoadedFromFile)
                    {
                        // With no CRC loaded from the file, nothing is written. The response is
                        // set to the enum's zero value instead of keeping the previous state's
                        // response.
                        cFirmware.FirmwareActionResponse = 0;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", App.CRC Initialization Error", false, false);
                    }
                    else
                    {
                        // The debug string built here is reused by LOCAL_APP_CRC_MISMATCH_REQUEST_CRC, which
                        // appends the bootloader's CRC to it.
                        GetEncryptedFileCRCDebugInformation(cFirmware);

                        field = "fwuApplicationCRC";
                        df = new DataField(field);

                        // As with the IV, the CRC is sent from a copy of the array stored on the
                        // machine.
                        bytearrayMessage = new byte[cFirmware.baFirmwarePaddedFileCRC.Length];

                        cFirmware.baFirmwarePaddedFileCRC.CopyTo(bytearrayMessage, 0);

                        if (!dataService.WriteAttribute(df, bytearrayMessage, true, out sendResponse))
                        {
                            cFirmware.FirmwareActionResponse = sendResponse;
                            LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write App CRC,  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                        }
                        else
                        {
                            cFirmware.FirmwareActionResponse = sendResponse;
                        }
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_SEND_CHECK_APP_CRC:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuAction";
                    message = 5.ToString();
                    // The CRC timeout is only logged here; this case passes no timeout to the
                    // write call.
                    LogFile.LogInfo("CustomCommandTimeout: Using FirmwareCalcTempCRCTimeout_ms: " + cFirmware.FirmwareCalcTempCRCTimeout_ms.ToString(), false, false);
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_REQUEST_APP_CRC_STATUS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // read status
                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_CRC_MISMATCH_REQUEST_CRC:
                    field = "fwuApplicationCRC";
                    // Cleared first, so a failed read leaves no mismatch text from before.
                    cFirmware.CRCMismatchInfo = "";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;

                        // The bootloader's CRC is appended twice: once as hex of the ushort's
                        // bytes and once as fieldData's big-endian print. Both go onto the debug
                        // string built in LOCAL_APP_SEND_CRC, and each pass through this state
                        // appends them again.
                        tempDisplayString = clsConfig.PadLead("Bootloader CRC, Hex", 30) + clsConfig.ByteArrayToHexForDisplay(clsConfig.UShortToByteArray(fieldData.Uint16type));
                        cFirmware.EncryptedFileCRCMsgBoxDebugString += Environment.NewLine + tempDisplayString;

                        tempDisplayString = clsConfig.PadLead("Bootloader CRC, Big-Endian", 30) + fieldData.PrintString(true);
                        cFirmware.EncryptedFileCRCMsgBoxDebugString += Environment.NewLine + tempDisplayString;

                        // CRCMismatchInfo holds the header and a blank line, then the whole
                        // accumulated debug string, so the file CRC and the bootloader CRC appear
                        // together.
                        tempDisplayString = "BOOTLOADER/APPLICATION CRC ERROR: " + Environment.NewLine + Environment.NewLine;
                        tempDisplayString += cFirmware.EncryptedFileCRCMsgBoxDebugString;
                        cFirmware.CRCMismatchInfo = tempDisplayString;
                    }
                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_SEND_BURN:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    field = "fwuAction";
                    message = 6.ToString();
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_POST_SEND_DO_DELAY:
                    LogFile.LogInfo("Waiting, FirmwareFullAppBurnProcessDelay_ms = " + cFirmware.FirmwareFullAppBurnProcessDelay_ms.ToString(), false, false);

                    // Blocks the update task for the delay read from fwuAppBurnDelay. The
                    // machine's next step runs only after this wait.
                    clsConfig.Wait(cFirmware.FirmwareFullAppBurnProcessDelay_ms);

                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_BURN_STATUS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // read status
                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }
                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_SEND_VERIFY:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;
                    field = "fwuAction";

                    df = new DataField(field);
                    message = 9.ToString();

                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_VERIFY_STATUS:
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;

                    // read status
                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                        // A failed verify-status read sets the current LED to an error, and the
                        // verify LED stays as it was.
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    else
                    {
                        // Published after any successful read, before the status value is parsed,
                        // so the LED switches on whatever status comes back.
                        this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.VERIFY_FIRMWARE_SIGNATURE, FirmwareLedState.ON));

                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.LOCAL_APP_BURN_COMPLETE:

                    this.eventAggregator.GetEvent<LedStateChangedEvent>().Publish(new LedStateChangedDetails(FirmwareLed.FIRMWARE_UPDATE_COMPLETE, FirmwareLedState.ON));

                    // One of the three places that set the result Begin exports. VALID is exported
                    // as BOOTLOADER_UPDATE_VALID.
                    cFirmware.DeviceEventUpdateResult = BootloaderUpdateResult.VALID;
                    break;

                case BootLoaderUpdateState.ERROR_CANCELLING_UPDATE:
                    // The local message is assigned here but not read before the method returns.
                    // Only DeviceEventUpdateResult reaches Begin's export.
                    message = cFirmware.FirmwareErrorString;
                    cFirmware.DeviceEventUpdateResult = BootloaderUpdateResult.ERROR;
                    break;

                case BootLoaderUpdateState.OPERATOR_CANCELLING_UPDATE:
                    // Cancel logs step 1 when the operator confirms. Steps 2 to 4 come from this
                    // state and the two cancel states that follow it.
                    LogFile.LogWarning(function, "Cancel, Step 2/4 ..", false, false);
                    // The message set here is logged when CLEAN_UP runs in the same pass
                    // only. Each call starts with an empty message.
                    cFirmware.FirmwareErrorString = "Firmware Update Canceled by End-User";
                    message = cFirmware.FirmwareErrorString;
                    tempDisplayString = cFirmware.FirmwareErrorString;
                    // CANCELLED is exported by Begin as BOOTLOADER_UPDATE_CANCEL.
                    cFirmware.DeviceEventUpdateResult = BootloaderUpdateResult.CANCELLED;
                    break;

                case BootLoaderUpdateState.OP_SEND_CANCEL:
                    LogFile.LogWarning(function, "Cancel, Step 3/4 ..", false, false);
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;
                    field = "fwuAction";
                    message = 3.ToString();
                    df = new DataField(field);
                    if (!dataService.WriteAttribute(df, message, true, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Write '" + field + "' = '" + message + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                    }
                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.OP_PROCESS_CANCEL_RESPONSE:
                    LogFile.LogWarning(function, "Cancel, Step 4/4 ..", false, false);
                    boolpreviousState = LogFile.ForceLogFileOnly;
                    LogFile.ForceLogFileOnly = true;
                    field = "fwuStatus";

                    if (!dataService.ReadAttribute(field, out fieldData, out sendResponse))
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        LogFile.LogWarning(function, "State: " + cFirmware.FirmwareMachineState.ToString() + ", Unable to Read '" + field + "',  Result = " + cFirmware.FirmwareActionResponse.ToString(), false, false);
                    }
                    else
                    {
                        cFirmware.FirmwareActionResponse = sendResponse;
                        Enum.TryParse(fieldData.Uint8type.ToString(), out BootLoaderStatus temp);
                        cFirmware.FirmwareStatusResponse = temp;
                    }

                    LogFile.ForceLogFileOnly = boolpreviousState;
                    break;

                case BootLoaderUpdateState.CLEAN_UP:
                    LogFile.LogInfo(function, message, false, false);

                    // Republishes the connection state and ends the activity started in
                    // INITIALIZATION, so listeners leave update mode even before Begin's final
                    // notification.
                    this.applicationNotifier.Notify(this.communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    this.ActivityHandler?.Invoke(this, new ActivityArgs(false));
                    break;

                // These states have no work on the controller side, so nothing is read, written or
                // logged for them here.
                case BootLoaderUpdateState.NONE:
                case BootLoaderUpdateState.VERIFY_FIRMWARE_FILE_VALID:
                case BootLoaderUpdateState.CONNECTION:
                case BootLoaderUpdateState.LOCAL_APPLICATION_UPDATE:
                case BootLoaderUpdateState.LOCAL_LOOP:
                case BootLoaderUpdateState.LOCAL_PAGE_BURN:
                case BootLoaderUpdateState.LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE:
                case BootLoaderUpdateState.LOC_PAGE_BURN_PAGE_BURN_WAIT:
                    break;

                default:
                    // A state with no case here is logged and otherwise ignored, and Begin still
                    // calls ProcessFirmwareState for it.
                    LogFile.LogWarning(function, "Unknown cFirmware.FirmwareMachineState: " + cFirmware.FirmwareMachineState.ToString(), false, false);
                    break;
            }
        }

        /// <summary>
        /// Reads the encrypted update file into the state machine. The file holds three 4-byte
        /// little-endian lengths for the CRC, the IV and the encrypted key, then those three blocks
        /// in that order, then the encrypted payload, which fills the rest of the file. Returns
        /// true only when every read completes. All copies to the machine come after the reads, so
        /// a failed read copies nothing.
        /// </summary>
        private bool LoadEncryptedFile(clsSendFirmwareStateMachine cFirmware)
        {
            string function = MethodBase.GetCurrentMethod().Name;

            bool functionReturnValue = false;
            try
            {
                if (!clsConfig.IsFileValid(cFirmware.FirmwareEncryptedFile))
                {
                    LogFile.LogWarning(function, "Unable to locate selected Encrypted Firmware File: '" + cFirmware.FirmwareEncryptedFile + "'", false, false);
                    return functionReturnValue;
                }

                LogFile.LogInfo(function, "Loading selected Encrypted Firmware File: '" + cFirmware.FirmwareEncryptedFile + "'", false, false);

                int intCRCLength = 0;
                int intIVLength = 0;
                int intEncryptedKeyLength = 0;

                // Opened read-only, and closed by the using block on every exit, including
                // exceptions.
                using (var fsFirmwareEncryptedAllPath = new System.IO.FileStream(cFirmware.FirmwareEncryptedFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] intLenBytes = new byte[4];

                    fsFirmwareEncryptedAllPath.Read(intLenBytes, 0, 4);
                    // The length is read as little-endian: bytes 02 00 00 00 give a CRC length of
                    // 2.
                    intCRCLength = clsConfig.ByteArrayToLittleEndianInt(intLenBytes, 0);
                    LogFile.LogInfo(function, clsConfig.PadLead("CRC Length", 30) + intCRCLength.ToString(), false, false);

                    intLenBytes = new byte[4];
                    fsFirmwareEncryptedAllPath.Read(intLenBytes, 0, 4);
                    intIVLength = clsConfig.ByteArrayToLittleEndianInt(intLenBytes, 0);
                    LogFile.LogInfo(function, clsConfig.PadLead("IV Length", 30) + intIVLength.ToString(), false, false);

                    intLenBytes = new byte[4];
                    fsFirmwareEncryptedAllPath.Read(intLenBytes, 0, 4);
                    intEncryptedKeyLength = clsConfig.ByteArrayToLittleEndianInt(intLenBytes, 0);
                    LogFile.LogInfo(function, clsConfig.PadLead("Encrypted Key Length", 30) + intEncryptedKeyLength.ToString(), false, false);

                    byte[] inBytes = new byte[intCRCLength];
                    fsFirmwareEncryptedAllPath.Read(inBytes, 0, intCRCLength);

                    LogFile.LogInfo(function, clsConfig.PadLead("Padded File CRC, Bytes", 30) + clsConfig.ByteArrayToHexForDisplay(inBytes), false, false);

                    byte[] ivBytes = new byte[intIVLength];
                    fsFirmwareEncryptedAllPath.Read(ivBytes, 0, intIVLength);

                    LogFile.LogInfo(function, clsConfig.PadLead("IV, Bytes", 30) + clsConfig.ByteArrayToHexForDisplay(ivBytes), false, false);

                    byte[] encryptedKeyBytes = new byte[intEncryptedKeyLength];
                    fsFirmwareEncryptedAllPath.Read(encryptedKeyBytes, 0, intEncryptedKeyLength);

                    LogFile.LogInfo(function, clsConfig.PadLead("Encrypted Key, Bytes", 30) + clsConfig.ByteArrayToHexForDisplay(encryptedKeyBytes), false, false);

                    // The payload size is the file length minus the 12 header bytes and the three
                    // blocks. For example, a 4,254-byte file with lengths 2, 16 and 128 leaves
                    // 4,254 − 158 = 4,096 bytes.
                    byte[] encryptedAllBytes = new byte[fsFirmwareEncryptedAllPath.Length - (12 + intCRCLength + intIVLength + intEncryptedKeyLength)];
                    fsFirmwareEncryptedAllPath.Read(encryptedAllBytes, 0, (int)fsFirmwareEncryptedAllPath.Length - (12 + intCRCLength + intIVLength + intEncryptedKeyLength));

                    LogFile.LogInfo(function, clsConfig.PadLead("Encrypted File Length", 30) + encryptedAllBytes.Length.ToString(), false, false);

                    // Each block is copied into a new array on the machine, so the local buffers
                    // are not shared with it.
                    cFirmware.baFirmwarePaddedFileCRC = new byte[inBytes.Length];
                    inBytes.CopyTo(cFirmware.baFirmwarePaddedFileCRC, 0);
                    // LOCAL_APP_SEND_CRC refuses to send the CRC unless this flag is set. The
                    // flag saying the CRC is set for the bootloader is cleared here, so it is set
                    // again only when the debug information is rebuilt.
                    cFirmware.boolFirmwarePaddedUnencryptedCRCLoadedFromFile = true;
                    cFirmware.boolFirmwarePaddedUnencryptedCRCSetForBootloader = false;

                    cFirmware.FirmwareAESIV = new byte[ivBytes.Length];
                    ivBytes.CopyTo(cFirmware.FirmwareAESIV, 0);

                    cFirmware.FirmwareRSAEncryptedAESKey = new byte[encryptedKeyBytes.Length];
                    encryptedKeyBytes.CopyTo(cFirmware.FirmwareRSAEncryptedAESKey, 0);

                    cFirmware.baFirmwareEncryptedAllBytes = new byte[encryptedAllBytes.Length];
                    encryptedAllBytes.CopyTo(cFirmware.baFirmwareEncryptedAllBytes, 0);

                    LogFile.LogInfo(function, "Encrypted File Loading Complete.", false, false);
                    functionReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                string tempString = "Error Reading Encrypted File: " + cFirmware.FirmwareEncryptedFile;
                LogFile.LogError(function, tempString, ex, true, false, false);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Sends the encrypted key to the device as four 32-byte parts, in attributes
        /// fwuRSAEncryptedAESKeyP1 to P4, and stops at the first part whose response is not
        /// WRITE_ACK. Returns true only when all four parts are acknowledged. An exception logs the
        /// whole key in hex and returns false.
        /// </summary>
        private bool SendRSAEncryptedAESKey(ref clsSendFirmwareStateMachine cFw)
        {
            string function = MethodBase.GetCurrentMethod().Name;

            bool functionReturnValue = false;
            try
            {
                bool boolSuccess = true;
                ProtocolMsgType sendResponse = 0;
                byte[] message = new byte[0];
                string strTempField = "";
                string strFieldBase = "fwuRSAEncryptedAESKey";
                for (int i = 0; i < 4; i++)
                {
                    strTempField = strFieldBase + "P" + (i + 1).ToString();
                    message = new byte[cFw.FirmwareRSAEncryptedAESKey.Length / 4];
                    // Part i takes 32 bytes starting at i * 32; for example, part 3 (i = 2) takes
                    // bytes 64 to 95. The four parts cover bytes 0 to 127 of the key.
                    message = clsConfig.ByteArraySubarray(cFw.FirmwareRSAEncryptedAESKey, i * 32, 32); // 32
                    sendResponse = 0;
                    // The log gives attribute numbers 115 to 118 for parts 1 to 4.
                    LogFile.LogInfo(function + ", Sending " + strFieldBase + ", Part # " + (i + 1).ToString() + "/4, WRITE Attribute #" + (115 + i).ToString(), false, false);
                    DataField df = new DataField(strTempField);
                    // Success is judged from sendResponse alone; the bool that WriteAttribute
                    // returns is discarded.
                    _ = this.dataService.WriteAttribute(df, message, true, out sendResponse);
                    LogFile.LogInfo(function, clsConfig.PadLead("Writing Field", 30) + strTempField, true, false);
                    LogFile.LogInfo(function, clsConfig.PadLead(strTempField, 30) + clsConfig.ByteArrayToHexForDisplay(message), true, false);
                    LogFile.LogInfo(function, clsConfig.PadLead("Response", 30) + sendResponse.ToString(), true, false);
                    // A part that is not acknowledged leaves boolSuccess false and skips the
                    // remaining parts, so the device may hold only some of the key.
                    if (sendResponse != ProtocolMsgType.WRITE_ACK)
                    {
                        LogFile.LogInfo(function, " - WRITE FAILED, CANNOT CONTINUE...", false, false);
                        boolSuccess = false;
                        break;
                    }

                    LogFile.LogInfo(function, " RSA-Encrypted AES Key, Part #" + (i + 1).ToString() + ", Attribute " + (115 + i).ToString() + " successful.", true, false);
                    if (i == 3)
                    {
                        LogFile.LogInfo(function, "RSA-ENCRYPTED AES KEY EXCHANGE SUCCESSFUL", false, false);
                    }
                }

                if (boolSuccess)
                {
                    functionReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                string tempString = "Error Sending RSA-Ecrypted AES Key: " + clsConfig.ByteArrayToHexForDisplay(cFw.FirmwareRSAEncryptedAESKey);
                LogFile.LogError(function, tempString, ex, true, false, false);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Derives the CRC forms shown in logs and the mismatch text, and marks the CRC as set for
        /// the bootloader. The string it returns is empty on every path; the text it builds travels
        /// through EncryptedFileCRCMsgBoxDebugString, which LOCAL_APP_CRC_MISMATCH_REQUEST_CRC
        /// extends.
        /// </summary>
        private string GetEncryptedFileCRCDebugInformation(clsSendFirmwareStateMachine cFw)
        {
            string function = MethodBase.GetCurrentMethod().Name;
            string functionReturnValue = "";
            try
            {
                // The LE and BE fields come from two clsConfig helpers reading the same first two
                // bytes of the file CRC. Both values are listed below, so either byte order can be
                // matched against the bootloader's value.
                cFw.usFirmwarePaddedUnencryptedLECRC = clsConfig.ByteArrayToUShort(cFw.baFirmwarePaddedFileCRC, 0);

                cFw.usFirmwarePaddedUnencryptedBECRC = clsConfig.ByteArrayToUShortForSAME70(cFw.baFirmwarePaddedFileCRC, 0);

                cFw.baFirmwarePaddedFileReverseCRC = new byte[cFw.baFirmwarePaddedFileCRC.Length];
                cFw.baFirmwarePaddedFileCRC.CopyTo(cFw.baFirmwarePaddedFileReverseCRC, 0);

                // The reversed copy is kept on the machine alongside the original; the original
                // array stays unchanged.
                Array.Reverse(cFw.baFirmwarePaddedFileReverseCRC);

                // Set only when the lines above did not throw, so an exception while reading the
                // CRC leaves this flag false.
                cFw.boolFirmwarePaddedUnencryptedCRCSetForBootloader = true;

                string tempLineForDisplay = "";
                string strmsg = "";

                tempLineForDisplay = "Application Encrypted File:";
                LogFile.LogInfo(tempLineForDisplay, false, false);
                strmsg += tempLineForDisplay + Environment.NewLine;

                tempLineForDisplay = cFw.FirmwareEncryptedFile;
                LogFile.LogInfo(tempLineForDisplay, false, false);
                strmsg += tempLineForDisplay + Environment.NewLine + Environment.NewLine;

                tempLineForDisplay = clsConfig.PadLead("App CRC, Hex", 30) + clsConfig.ByteArrayToHexForDisplay(cFw.baFirmwarePaddedFileCRC);
                LogFile.LogInfo(tempLineForDisplay, false, false);
                strmsg += tempLineForDisplay + Environment.NewLine;

                tempLineForDisplay = clsConfig.PadLead("App CRC, Big-Endian", 30) + cFw.usFirmwarePaddedUnencryptedBECRC.ToString();
                LogFile.LogInfo(tempLineForDisplay, false, false);
                strmsg += tempLineForDisplay + Environment.NewLine;

                tempLineForDisplay = clsConfig.PadLead("App CRC, Little-Endian", 30) + cFw.usFirmwarePaddedUnencryptedLECRC.ToString();
                LogFile.LogInfo(tempLineForDisplay, false, false);
                strmsg += tempLineForDisplay + Environment.NewLine;

                clsConfig.Wait(1);

                // Assigned last, so after an exception the previous debug string stays in place,
                // and the mismatch state appends to that.
                cFw.EncryptedFileCRCMsgBoxDebugString = strmsg;
            }
            catch (Exception ex)
            {
                string tempString = "Error building CRC Debug string for Encrypted File: " + cFw.FirmwareEncryptedFile;
                LogFile.LogError(function, tempString, ex, true, false, false);
            }

            return functionReturnValue;
        }
        #endregion

        /// <summary>
        /// Observer callback from applicationNotifier. Only a DISCONNECTED state during an active
        /// update has any effect, and every other state is ignored.
        /// </summary>
        public void Update(ApplicationStates state)
        {
            if (state == ApplicationStates.DISCONNECTED)
            {
                if (this.applicationService.FirmwareDetails.UpdateActive)
                {
                    // Cancel is started without being awaited. The operator is still asked to
                    // confirm, so the update stops only after a Yes.
                    this.Cancel();
                }
            }
        }
    }
}
