/*
 * Starts and stops a streaming recording of device attributes, running each operation on a
 * background task. Begin first checks that no stream is active and the device is connected. It
 * then checks that the device type and the meter type and port pairing are allowed, and that the
 * chosen attributes pass the access-level and streamable checks. Only then does it build and start
 * a clsStreaming object. StreamDetails.StreamingIsActive is the shared state, written by Begin, by
 * Cancel and by the stream's own IsActiveHandler events. The controller subscribes to application
 * state at construction, and a DISCONNECTED update cancels an active stream.
 */
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace DiagnosticGui.Controller
{
    public class StreamController : ITransferController<StreamingViewModel>, IActivityNotifier, INotified<ApplicationStates>
    {
        private readonly ICommunicationService communicationService;
        private readonly IDataService dataService;
        private readonly IUserMessageService userMessageService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IApplicationService applicationService;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        /// <summary>
        /// Holds the most recently created stream and survives across Begin calls. Each successful
        /// setup in Begin replaces it, and nothing here sets it back to null, so Cancel's null
        /// branch is reached only before the first stream is built.
        /// </summary>
        private clsStreaming streamFile;

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public StreamController(ICommunicationService communicationService,
            IDataService dataService,
            IUserMessageService userMessageService,
            IAccessLevelService accessLevelService,
            IApplicationService applicationService)
        {
            this.communicationService = communicationService;
            this.dataService = dataService;
            this.userMessageService = userMessageService;
            this.accessLevelService = accessLevelService;
            this.applicationService = applicationService;
            // The cast assumes the application service also implements
            // IObserverNotifier<ApplicationStates>. If it does not, the constructor throws
            // InvalidCastException.
            this.applicationNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
            // Subscribing here is what lets Update receive state changes and cancel the stream on
            // disconnect.
            this.applicationNotifier.Subscribe(this);
        }

        /// <summary>
        /// Runs every check on a background task. Any failed check logs a message and returns
        /// without starting, and StreamingIsActive then ends up false unless a stream was already active.
        /// </summary>
        public Task Begin()
        {
            // Captured before the task starts, so log entries carry the name Begin rather than
            // that of the delegate the task runs.
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                // Holds the StartStreaming result. It stays false on every early return, except the
                // already-active one, and on exception, so the finally block always writes a definite state.
                bool isActive = false;

                try
                {
                    // Publishes the current connection state before any checks. Update reacts to
                    // this same kind of notification, so a DISCONNECTED state while
                    // StreamingIsActive is set triggers Cancel.
                    this.applicationNotifier.Notify(this.communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.STREAMING_STOP);

                    if (this.applicationService.StreamDetails.StreamingIsActive)
                    {
                        LogFile.LogErrorNoException(function, "Cannot Start Streaming, Streaming is already active.", false, false);
                        isActive = true;
                        return;
                    }

                    if (!this.communicationService.Communication.IsConnected)
                    {
                        LogFile.LogErrorNoException(function, "Cannot Start Streaming, Device is Not Connected.", false, false);
                        return;
                    }

                    // Only the Talaria device type may stream; every other type logs an error and
                    // returns.
                    if (clsGlobals.DeviceType != DeviceType.Talaria)
                    {
                        LogFile.LogErrorNoException(function, string.Format("Cannot Start Streaming, Streaming is Not Supported for Device '{0}'", clsGlobals.DeviceType), false, false);
                        return;
                    }

                    // Must use serial
                    if (clsGlobals.DeviceMeterType == MeterType.GAS_G4)
                    {
                        // The two branches are opposite: a GAS_G4 meter is refused on a USB port,
                        // while the four meter types below are refused on any port that is not
                        // USB.
                        if (this.communicationService.Communication.IsCurrentCOMPortUSB())
                        {
                            LogFile.LogWarning(new string('*', 70), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning("Cannot Start Streaming..", false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(string.Format("Streaming via USB is Not Supported for Meter Type '{0}',", clsGlobals.DeviceMeterType), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(string.Format("Streaming is only supported for '{0}' via Serial Connection.", clsGlobals.DeviceMeterType), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(new string('*', 70), false, false);
                            return;
                        }
                    }
                    else if (clsGlobals.DeviceMeterType == MeterType.ELECTRIC_E4 ||
                          clsGlobals.DeviceMeterType == MeterType.EXTERNAL_SENSOR ||
                          clsGlobals.DeviceMeterType == MeterType.WATER_E4 ||
                          clsGlobals.DeviceMeterType == MeterType.WATER_GSM)
                    {
                        if (!this.communicationService.Communication.IsCurrentCOMPortUSB())
                        {
                            LogFile.LogWarning(new string('*', 70), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning("Cannot Start Streaming..", false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(string.Format("Streaming via Serial is Not Supported for Meter Type '{0}',", clsGlobals.DeviceMeterType), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(string.Format("Streaming is only supported for '{0}' via USB Connection.", clsGlobals.DeviceMeterType), false, false);
                            LogFile.LogWarning(" ", false, false);
                            LogFile.LogWarning(new string('*', 70), false, false);
                            return;
                        }
                    }
                    else
                    {
                        LogFile.LogErrorNoException(function, string.Format("Cannot Start Streaming, Streaming is not support for Meter Type '{0}'", clsGlobals.DeviceMeterType), false, false);
                        return;
                    }

                    // Labels the attribute source for the access-level message. For example, with
                    // StreamSelectedAttributes false and StreamTag "A1", it gives "Stream Tag 'A1'
                    // Attributes".
                    string errorType = applicationService.StreamDetails.StreamSelectedAttributes ? "Stream Selected Attributes" : "Stream Tag '" + this.applicationService.StreamDetails.StreamTag + "' Attributes";

                    bool AllowElevatedLevelsForReadOnlyAttributes = true;
                    string wrongReadWriteLevelAlsoErrorMessage;
                    // GetListOfAttributesToOutput(STREAMING_FILE) is called separately here, in
                    // the streamable check and in the clsStreaming constructor. Each check
                    // therefore works on its own fetched list. The local set to true goes in as
                    // the second argument, and the fourth is a literal false.
                    if (!this.dataService.Database.ConfirmAllAttributesAreReadableWritableForAccessLevel(
                        this.accessLevelService.CurrentAccess,
                        AllowElevatedLevelsForReadOnlyAttributes,
                        this.applicationService.GetListOfAttributesToOutput(FileTypeEnum.STREAMING_FILE),
                        false,
                        out wrongReadWriteLevelAlsoErrorMessage))
                    {
                        LogFile.LogWarning(function, wrongReadWriteLevelAlsoErrorMessage, false, false);
                        this.userMessageService.ShowAccessLevelError(AccessLevelOperation.STREAM, wrongReadWriteLevelAlsoErrorMessage, errorType, this.accessLevelService.CurrentAccess);
                        return;
                    }

                    string unstreamableAttrbList;
                    // Runs only after the access-level check passes. On failure, the list of
                    // unstreamable attributes is both logged and shown to the user.
                    if (!this.dataService.Database.ConfirmAllAttributesAreStreamable(this.applicationService.GetListOfAttributesToOutput(FileTypeEnum.STREAMING_FILE), out unstreamableAttrbList))
                    {
                        LogFile.LogWarning(function, unstreamableAttrbList, false, false);
                        this.userMessageService.ShowUnstreamableError(unstreamableAttrbList);
                        return;
                    }

                    // The log folder is verified and the details saved before the output filename
                    // is built and the stream file created from it.
                    this.applicationService.VerifyLogFolder();
                    this.applicationService.SaveDetails();

                    string logFilename = this.applicationService.GetOutputFilename(FileTypeEnum.STREAMING_FILE, "");

                    LogFile.LogWarning(function, "Creating Streaming File: " + logFilename, false, false);

                    // The previous stream is disposed before a new one is made. Its
                    // IsActiveHandler is detached only after Dispose and the wait, so events it
                    // raises while being disposed still reach StreamingIsActive.
                    if (this.streamFile != null)
                    {
                        this.streamFile.Dispose();
                    }

                    clsConfig.Wait(100);

                    if (this.streamFile != null)
                    {
                        // Detaching stops the old stream's later events from overwriting the state
                        // of the new one.
                        this.streamFile.IsActiveHandler -= IsActiveHandler;
                    }

                    // StreamRateCycles and StreamDuration are cast to int for the constructor.
                    streamFile = new clsStreaming(
                        (int)applicationService.StreamDetails.StreamRateCycles,
                        (int)applicationService.StreamDetails.StreamDuration,
                        this.applicationService.GetListOfAttributesToOutput(FileTypeEnum.STREAMING_FILE),
                        logFilename,
                        this.applicationService.StreamDetails.OpenAfterStreaming,
                        communicationService,
                        dataService);

                    // Attached before StartStreaming, so any state change the stream raises while
                    // starting is recorded.
                    this.streamFile.IsActiveHandler += IsActiveHandler;

                    // The return value becomes isActive, and the finally block then writes it,
                    // overriding anything IsActiveHandler set during the start.
                    isActive = this.streamFile.StartStreaming();
                }
                catch (Exception ex)
                {
                    string message = "Error Recording Log File";
                    LogFile.LogError(function, message, ex, true, false, false);
                }
                finally
                {
                    // Runs on every path, including every early return and any exception, so
                    // StreamingIsActive always ends up matching the outcome of this call. It is
                    // followed by a fresh connection-state notification.
                    this.applicationService.StreamDetails.StreamingIsActive = isActive;
                    this.applicationNotifier.Notify(this.communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
            });
        }

        /// <summary>
        /// Lets the stream push its own active flag into StreamDetails at any time, for example
        /// when it stops by itself.
        /// </summary>
        private void IsActiveHandler(object sender, bool e)
        {
            this.applicationService.StreamDetails.StreamingIsActive = e;
        }

        public Task Pause()
        {
            // Throws directly rather than returning a faulted task, so callers see the exception
            // at the call.
            throw new NotSupportedException();
        }

        public Task Reset()
        {
            throw new NotSupportedException();
        }

        public Task Cancel()
        {
            // Captured outside the task so log entries carry the name Cancel.
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.STREAMING_STOP);
                    // Cleared before any stop attempt, so the state ends false even when there is
                    // no stream or it is already inactive. The later IsActiveHandler events can
                    // still change it.
                    this.applicationService.StreamDetails.StreamingIsActive = false;

                    if (this.streamFile == null)
                    {
                        LogFile.LogWarning(function, "Streaming is not currently running, cannot stop.", false, false);
                    }
                    else
                    {
                        // An inactive stream is not stopped, and only a warning is logged.
                        if (!streamFile._IsActive)
                        {
                            LogFile.LogWarning(function, "Streaming is not currently active, cannot stop.", false, false);
                        }
                        else
                        {
                            streamFile.StopStreaming();
                            // Polls IsThreadComplete with a Wait(100) between checks. The loop
                            // exits only when the stream's thread reports completion, so Cancel's
                            // task does not finish before that.
                            while (!(streamFile.IsThreadComplete()))
                            {
                                clsConfig.Wait(100);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = "Error Waiting for Streaming to Finish, Phase I";
                    LogFile.LogError(function, errorMessage, ex, false, false, false);
                }

                // Kept in a separate try so that a failure while stopping still lets the
                // connection state be published.
                try
                {
                    this.applicationNotifier.Notify(this.communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
                catch (Exception ex)
                {
                    string errorMessage = "Error Waiting for Streaming to Finish, Phase II";
                    LogFile.LogError(function, errorMessage, ex, false, false, false);
                }
            });
        }

        /// <summary>
        /// Only DISCONNECTED has any effect, and only while StreamingIsActive is set; other states
        /// are ignored.
        /// </summary>
        public void Update(ApplicationStates state)
        {
            if (state == ApplicationStates.DISCONNECTED)
            {
                if (this.applicationService.StreamDetails.StreamingIsActive)
                {
                    // The returned task is not awaited, so Update returns while the stop and its
                    // completion wait carry on in the background.
                    this.Cancel();
                }
            }
        }
    }
}
