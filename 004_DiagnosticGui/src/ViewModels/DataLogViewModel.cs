/*
 * Runs the data-logging page of the diagnostic GUI. Its commands start and stop a recording thread
 * held in a clsRecordFile, download a waveform through the same record-file setup, export, reload
 * or initialize device attributes through the record operations service, and start or cancel a
 * data-log transfer. ApplicationService.DataLoggingDetails.IsActive is shared state: recording and
 * waveform starts refuse to run while it is set, export sets it, and OnActivityHandler copies it
 * from activity events raised by the record operations service, the transfer controller and the
 * current record file. IsStartEnabled and IsStopEnabled mirror that flag so that only one of start
 * and stop is offered. Initialize, stop, export and the database test do their work inside
 * Task.Factory.StartNew, and most handlers log through DeviceEvents.UpdateLogStartLocation at the
 * start and ExportDeviceEvent at the end, then notify applicationNotifier of the connection state.
 */
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Events;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// This file implements the DataLogViewModel class
    /// </summary>
    public class DataLogViewModel : FileInputNavigationViewModelBase
    {
        /// <summary>
        /// Backing field for IsStopEnabled. It starts false, so stop cannot run until a start
        /// succeeds or an activity event reports an active recording.
        /// </summary>
        private bool isStopEnabled;
        private readonly ICommunicationService communicationService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IRecordOperationsService recordOperationsService;
        private readonly IResourceUtil resourceUtil;
        private readonly IEventAggregator eventAggregator;
        private readonly ITransferController<DataLogViewModel> dataLogTransferController;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        private readonly IDataService dataService;
        /// <summary>
        /// The record file created by the most recent OnStartRecording or OnDownloadWaveform. It
        /// stays null until one of them runs. It is kept so the next start can unsubscribe from its
        /// events, and so OnStopRecording can signal it to stop. A stop therefore depends on a
        /// start having assigned it first.
        /// </summary>
        private clsRecordFile recordFile;

        /// <summary>
        /// Gets or sets EnableStart
        /// </summary>
        public bool IsStartEnabled { get => isStartEnabled; set => SetProperty(ref isStartEnabled, value); }
        /// <summary>
        /// Starts true so that recording can be started as soon as the page is shown.
        /// </summary>
        private bool isStartEnabled = true;

        /// <summary>
        /// Gets or sets EnableStop
        /// </summary>
        public bool IsStopEnabled { get => isStopEnabled; set => SetProperty(ref isStopEnabled, value); }

        /// <summary>
        /// The StartRecordingCommand 
        /// </summary>
        public ICommand StartRecordingCommand { get; }

        /// <summary>
        /// The StopRecordingCommand
        /// </summary>
        public ICommand StopRecordingCommand { get; }

        /// <summary>
        /// The ExportAttributesCommand 
        /// </summary>
        public ICommand ExportAttributesCommand { get; }

        /// <summary>
        /// The commands from here to OpenDataLogCommand are each bound in the constructor to one
        /// private handler further down.
        /// </summary>
        public ICommand InitializeCommand { get; }

        public ICommand ReloadCommand { get; }

        public ICommand TestAttributeDatabaseCommand { get; }

        public ICommand QueryForSerialCommand { get; }

        public ICommand SaveSettingsCommand { get; }

        public ICommand LoadSettingsCommand { get; }

        public ICommand ResetSettingsCommand { get; }

        public ICommand ViewLogFileCommand { get; }

        public ICommand FirmwareComPortsCommand { get; }

        public ICommand DownloadWaveformCommand { get; }

        /// <summary>
        /// This command and StopDownloadDataLogCommand go through dataLogTransferController and do
        /// nothing when that controller is null.
        /// </summary>
        public ICommand DownloadDataLogCommand { get; }

        public ICommand StopDownloadDataLogCommand { get; }

        /// <summary>
        /// This is a plain DelegateCommand. Its handler only picks the export folder that
        /// OnDownloadDataLog checks later.
        /// </summary>
        public ICommand OpenDataLogCommand { get; }

        /// <summary>
        /// Gets or sets Details
        /// </summary>
        protected override IFilePathViewModel Details => ApplicationService.DataLoggingFileDetails;

        /// <summary>
        /// Gets or sets the filter
        /// </summary>
        protected override string Filter { get; }

        /// <summary>
        /// Gets or sets the extension
        /// </summary>
        protected override string Extension => "*.csv";

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        protected override string Message => "Select the directory to store LOG.CSV files";

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLogViewModel"/> class
        /// </summary>
        /// <param name="communicationService"><see cref="ICommunicationService"/></param>
        /// <param name="userMessageService"><see cref="IUserMessageService"/></param>
        /// <param name="applicationService"><see cref="IApplicationService"/></param>
        /// <param name="dataService"><see cref="IDataService"/></param>
        /// <param name="windowService"><see cref="IWindowService"/></param>
        /// <param name="accessLevelService"><see cref="IAccessLevelService"/></param>
        /// <param name="resourceUtil"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="dataLogTransferController"></param>
        /// <param name="recordOperationsService"><see cref="IRecordOperationsService"/></param>
        /// <param name="applicationNotifier"><see cref="IObserverNotifier{ApplicationStatus}"/></param>
        public DataLogViewModel(ICommunicationService communicationService, IUserMessageService userMessageService, IApplicationService applicationService, IDataService dataService, IWindowService windowService, IAccessLevelService accessLevelService, IRecordOperationsService recordOperationsService, IResourceUtil resourceUtil, IEventAggregator eventAggregator, ITransferController<DataLogViewModel> dataLogTransferController, IObserverNotifier<ApplicationStates> applicationNotifier)
            : base(applicationService, userMessageService, windowService)
        {
            // Holds the injected services in fields. The constructor subscribes to their activity
            // events, and the command handlers use them.
            this.communicationService = communicationService;
            this.accessLevelService = accessLevelService;
            this.recordOperationsService = recordOperationsService;
            this.resourceUtil = resourceUtil;
            this.eventAggregator = eventAggregator;
            this.dataLogTransferController = dataLogTransferController;
            this.applicationNotifier = applicationNotifier;
            this.dataService = dataService;

            // The can-execute lambdas read IsStartEnabled and IsStopEnabled, and ObservesProperty
            // re-evaluates them when those properties change. Setting the two flags anywhere in
            // this class is what enables or disables the start and stop commands.
            StartRecordingCommand = new AsyncCommand(OnStartRecording, () => IsStartEnabled)
                                                    .ObservesProperty(() => IsStartEnabled);
            StopRecordingCommand = new AsyncCommand(OnStopRecording, () => IsStopEnabled)
                                                    .ObservesProperty(() => IsStopEnabled);
            // The remaining commands have no can-execute condition, so they can run whatever the
            // recording state is.
            ExportAttributesCommand = new AsyncCommand(OnExportAttributes);
            InitializeCommand = new AsyncCommand(OnInitialize);
            ReloadCommand = new AsyncCommand(OnReload);
            TestAttributeDatabaseCommand = new AsyncCommand(OnTestAttributeDatabase);
            QueryForSerialCommand = new AsyncCommand(OnQueryForSerial);
            SaveSettingsCommand = new AsyncCommand(OnSaveSettings, this);
            LoadSettingsCommand = new AsyncCommand(OnLoadSettings, this);
            ResetSettingsCommand = new AsyncCommand(OnResetSettings, this);
            ViewLogFileCommand = new AsyncCommand(OnViewLogFile, this);
            FirmwareComPortsCommand = new AsyncCommand(OnFirmwareComPorts);
            DownloadWaveformCommand = new AsyncCommand(OnDownloadWaveform);
            DownloadDataLogCommand = new AsyncCommand(OnDownloadDataLog);
            StopDownloadDataLogCommand = new AsyncCommand(OnStopDownloadDataLog);
            // This command is synchronous, unlike the AsyncCommand instances above.
            OpenDataLogCommand = new DelegateCommand(OnOpenDataLog);

            // subscribe to the recording thread activity event
            recordOperationsService.ActivityHandler += OnActivityHandler;
            // The transfer controller may be null. Every use of it in this class, including this
            // subscription, checks for null first.
            if (dataLogTransferController != null)
            {
                dataLogTransferController.ActivityHandler += OnActivityHandler;
            }
        }

        /// <summary>
        /// The finalizer removes the two handlers that the constructor added to the record
        /// operations service and the transfer controller.
        /// </summary>
        ~DataLogViewModel()
        {
            // de-subscribe to the recording thread activity event
            recordOperationsService.ActivityHandler -= OnActivityHandler;
            if (dataLogTransferController != null)
            {
                dataLogTransferController.ActivityHandler -= OnActivityHandler;
            }
        }

        /// <summary>
        /// Sets the E0/E1 activity labels before the base navigation runs. The conditions are
        /// tested in order: disconnected, boot loader active, application busy, otherwise read the
        /// device. When disconnected, only a warning is logged and the labels keep whatever values
        /// they had before.
        /// </summary>
        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            // check if connected first and display access level type
            if (!communicationService.Communication.IsConnected)
            {
                LogFile.LogWarning("Data Logging Not Available: Device not connected ..");
            }
            else if (communicationService.IsBootLoaderActive == true)
            {
                LogFile.LogWarning("Data Logging Not Available: Connected to BootLoader..");
                // With the boot loader running, the electrode state cannot be read, so both labels
                // show N/A instead of a value.
                ApplicationService.DataLoggingDetails.E0Active = "N/A";
                ApplicationService.DataLoggingDetails.E1Active = "N/A";
            }
            else if (ApplicationService.IsBusy)
            {
                LogFile.LogWarning("\nWarning, the Meter is busy..");
                ApplicationService.DataLoggingDetails.E0Active = "<Unknown>";
                ApplicationService.DataLoggingDetails.E1Active = "<Unknown>";
            }
            else
            {
                // Chooses which message is logged. Either way, the attribute reads below still
                // run.
                if (communicationService.IsBootLoaderActive == true)
                {
                    LogFile.LogWarning("\nWarning, Calibration Active (fmProcessMode=1)..");
                }
                else
                {
                    LogFile.LogInfo("Use for long term asynchronous data logging");
                }

                // Resets both labels before reading, so a failed read shows <Unknown> rather than
                // a value left over from an earlier visit.
                ApplicationService.DataLoggingDetails.E0Active = "<Unknown>";
                ApplicationService.DataLoggingDetails.E1Active = "<Unknown>";

                // elect0active is read first. A Uint8type of 1 gives "Active", and any other
                // value, such as 0 or 2, gives "NOT Active".
                if (dataService.ReadAttribute("elect0active", out var attributeData, out var _))
                {
                    if (attributeData.Uint8type == 1)
                    {
                        ApplicationService.DataLoggingDetails.E0Active = "Active";
                    }
                    else
                    {
                        ApplicationService.DataLoggingDetails.E0Active = "NOT Active";
                    }

                    // elect1active is read only when the elect0active read succeeded. If the first
                    // read fails, both labels stay <Unknown>.
                    if (dataService.ReadAttribute("elect1active", out attributeData, out _))
                    {
                        if (attributeData.Uint8type == 1)
                        {
                            ApplicationService.DataLoggingDetails.E1Active = "Active";
                        }
                        else
                        {
                            ApplicationService.DataLoggingDetails.E1Active = "NOT Active";
                        }
                    }
                }
            }
            // The base navigation runs on every path, including the not-connected and busy cases.
            return base.OnNavigated(context, token);
        }

        /// <summary>
        /// Opens a folder picker that starts at the current recording folder. FilePath changes only
        /// when the dialog returns OK, and the value comes from the dialog parameter keyed by the
        /// literal string "Constants.FilePath". The dialog must set its result under that exact
        /// key.
        /// </summary>
        protected override void OnSelectFile()
        {
            var dialogResult = WindowService.SelectFolderDialog(Message, Details.FilePath);
            if (dialogResult.Result == ButtonResult.OK)
            {
                Details.FilePath = dialogResult.Parameters.GetValue<string>("Constants.FilePath");
            }
        }

        /// <summary>
        /// Works like OnSelectFile but updates ExportPath. OnDownloadDataLog requires this path to
        /// be an existing directory.
        /// </summary>
        private void OnOpenDataLog()
        {
            var dialogResult = WindowService.SelectFolderDialog(Message, Details.ExportPath);
            if (dialogResult.Result == ButtonResult.OK)
            {
                Details.ExportPath = dialogResult.Parameters.GetValue<string>("Constants.FilePath");
            }
        }

        /// <summary>
        /// Copies the event's IsActive flag into the shared logging details and sets the two
        /// command flags as opposites. For example, IsActive true disables start and enables stop,
        /// and false does the reverse.
        /// </summary>
        private void OnActivityHandler(object sender, ActivityArgs args)
        {
            ApplicationService.DataLoggingDetails.IsActive = args.IsActive;
            IsStartEnabled = !args.IsActive;
            IsStopEnabled = args.IsActive;
        }

        /// <summary>
        ///     List the computer's COM ports
        /// </summary>
        private Task OnFirmwareComPorts()
        {
            // Writes the handler name through OutputFunction, then lists the extended COM ports.
            // The list returned through the out parameter is discarded.
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);
            COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out _);
            return Task.CompletedTask;
        }

        private Task OnViewLogFile()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);
            // Shows the application log file. No extra path is passed, only string.Empty.
            ApplicationService.ViewFile(FileTypeEnum.APPLICATION_LOG_FILE, string.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores default settings. The existing INI file is deleted only if IsFileValid accepts
        /// it. LoadDetailsAsync then runs, followed by SaveDetailsAsync, which writes a new
        /// settings file as the log message describes. This order matters: saving before loading
        /// would write the old in-memory values back out.
        /// </summary>
        private async Task OnResetSettings()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);

            var iniFile = clsConfig.GetApplicationIniFilePath();
            if (clsConfig.IsFileValid(iniFile))
            {
                // delete current file
                var fileInfo = clsConfig.GetFileinfoForPath(iniFile);
                LogFile.LogInfo("Deleting " + iniFile);
                fileInfo.Delete();
            }

            LogFile.LogInfo("Creating default settings file and reloading GUI");
            await ApplicationService.LoadDetailsAsync(CancellationToken.None);
            await ApplicationService.SaveDetailsAsync(CancellationToken.None);
            resourceUtil.IndicateReady();
        }

        /// <summary>
        /// Imports settings from an INI file that the user picks. An empty path from the prompt
        /// means nothing was chosen, and nothing happens.
        /// </summary>
        private async Task OnLoadSettings()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);

            // prompt for refresh
            var newFile = clsConfig.PromptForExistingINIFile();
            if (newFile.Length > 0)
            {
                var iniFile = clsConfig.GetApplicationIniFilePath();
                // The chosen file overwrites the application INI file. A non-empty return from
                // CopyFile is treated as success, and only then are the settings reloaded and the
                // UI marked ready.
                if (clsConfig.CopyFile(newFile, iniFile, true) != string.Empty)
                {
                    LogFile.LogInfo("Reloading Settings = Reloading MainWindow ...");
                    await ApplicationService.LoadDetailsAsync(CancellationToken.None);
                    resourceUtil.IndicateReady();
                }
            }
        }

        /// <summary>
        /// Exports settings to a new INI file that the user names. An empty name means the prompt
        /// was cancelled.
        /// </summary>
        private async Task OnSaveSettings()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);

            var newFile = clsConfig.PromptForNewINIFile();
            if (newFile.Length > 0)
            {
                var iniFile = clsConfig.GetApplicationIniFilePath();
                // Saves the current details first, so the application INI file holds the current
                // settings before it is copied to the chosen file.
                await ApplicationService.SaveDetailsAsync(CancellationToken.None);
                clsConfig.CopyFile(iniFile, newFile, true);
                LogFile.LogInfo("Settings Export Complete");
            }
        }

        /// <summary>
        /// Only writes the handler name through OutputFunction and returns a completed task.
        /// </summary>
        private Task OnQueryForSerial()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the handler name, then passes the choice of an existing recording file to the
        /// record operations service.
        /// </summary>
        protected override void OnOpenFile()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);
            // open existing log file
            recordOperationsService.SelectExistingFile(FileTypeEnum.RECORDING_FILE);
        }

        /// <summary>
        /// Writes attributes from the reload export file to the device. Unlike Initialize and
        /// Export, this is awaited on the caller's context rather than moved to a new task. The
        /// connection state is sent to applicationNotifier both before and after the write so
        /// listeners can refresh around it. An exception is logged and not rethrown, so the command
        /// finishes normally.
        /// </summary>
        private async Task OnReload()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            try
            {
                // refesh device events saved / viewed
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.RELOAD);

                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                // read all attributes from file
                if (await recordOperationsService.WriteAllAttributesFromFileToDevice(FileTypeEnum.EXPORT_FILE_RELOAD))
                {
                    clsConfig.OutputFunction("RELOAD_SUCCESS");
                }
                else
                {
                    clsConfig.OutputFunction("RELOAD_FAILED");
                }

                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.RELOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            catch (Exception ex)
            {
                var errorMsg = "Error Executing Manual File Reload";
                LogFile.LogError(function, errorMsg, ex);
            }
        }

        /// <summary>
        /// Runs attribute initialization inside Task.Factory.StartNew. The logging call in the
        /// catch block passes an extra true argument, which the reload handler does not pass.
        /// </summary>
        private Task OnInitialize()
        {
            // start task as not to lock UI
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.INITIALIZE);

                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    // The busy state is set before initialization and cleared right after it,
                    // before the device event is exported.
                    UiServices.SetBusyState();

                    // The result only selects which message is written, INIT_SUCCESS or
                    // INIT_FAILED.
                    if (recordOperationsService.DoInitializeAllAttributes())
                    {
                        clsConfig.OutputFunction("INIT_SUCCESS");
                    }
                    else
                    {
                        clsConfig.OutputFunction("INIT_FAILED");
                    }

                    UiServices.ClearBusyState();
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.INITIALIZE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
                catch (Exception ex)
                {
                    var errorMsg = "Error Initializing All INIT Attributes";
                    LogFile.LogError(function, errorMsg, ex, true);
                }
            });
        }

        /// <summary>
        /// Starts a recording. The two guards return from inside the try block, which also skips
        /// the final state update after the catch. On an early return, IsActive, the command flags
        /// and the notifier are left as they were.
        /// </summary>
        private async Task OnStartRecording()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var threadStartSuccessful = false;

            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.RECORDING_STOP);

                if (ApplicationService.DataLoggingDetails.IsActive)
                {
                    LogFile.LogWarning(function, "Cannot Start Recording, Recording Log is already active.");
                    return;
                }

                if (!communicationService.Communication.IsConnected)
                {
                    LogFile.LogWarning(function, "Cannot Start Recording, Device is not connected.");
                    return;
                }

                // Both commands are disabled while the record file is being set up, so neither can
                // run partway through.
                IsStartEnabled = false;
                IsStopEnabled = false;
                ApplicationService.VerifyLogFolder();

                // save the data logging details to file
                await ApplicationService.SaveDetailsAsync(CancellationToken.None);

                var outputFilename = ApplicationService.GetOutputFilename(FileTypeEnum.RECORDING_FILE, ApplicationService.DataLoggingFileDetails.FilePath);
                var recordingActive = false;
                // Builds the label for the attribute group. If RecordAllAttributes is true, the
                // label is "Record All Attributes". Otherwise, if ExportSelectedAttributes is
                // true, it is "Record Selected Attributes". Otherwise it uses the tag, for example
                // "Record Tag 'T1' Attributes" when RecordTag is T1.
                var groupOfParameters = ApplicationService.DataLoggingDetails.RecordAllAttributes ? "Record All Attributes" : ApplicationService.DataLoggingDetails.ExportSelectedAttributes ? "Record Selected Attributes" : $"Record Tag '{ApplicationService.DataLoggingDetails.RecordTag}' Attributes";

                // Set up Communications Log to bind to the File being logged
                clsGlobals.CommsLogInUse = new CommunicationsLog(ApplicationService.DeviceDetails.FirmwareVersion, communicationService.Communication.msDefaultCommunicationsInfo, groupOfParameters, UserMessageService);

                // unsubscribe from the previous recording file
                if (recordFile != null)
                {
                    // Detaches the previous record file's handler before recordFile is replaced.
                    // Otherwise events from the old file would keep changing the start and stop
                    // flags.
                    recordFile.ActivityHandler -= OnActivityHandler;
                }

                // start a new data logging file thread
                recordFile = new clsRecordFile(outputFilename, (float)ApplicationService.DataLoggingDetails.RecordInterval, (int)ApplicationService.DataLoggingDetails.RecordPeriod, ApplicationService.DataLoggingDetails.Average2Minutes, communicationService.Communication, ApplicationService.DataLoggingDetails.OpenAfterRecordingComplete, ApplicationService.DataLoggingDetails.ShowCommunicationInfo, ref recordingActive, accessLevelService.CurrentAccess, dataService);
                {
                    recordFile.ActivityHandler += OnActivityHandler;
                }
                ApplicationService.DataLoggingDetails.IsActive = recordingActive;

                // copy list of parameters to record
                recordFile.RecordingAttributesSelectedGroup = ApplicationService.RecordAttributeGroup;
                // Records the attributes listed for RECORDING_FILE. The second argument is 1 here,
                // while the waveform path passes WaveformSequenceReadCount.
                recordFile.SetListOfAttributes(ApplicationService.GetListOfAttributesToOutput(FileTypeEnum.RECORDING_FILE), 1);

                // Publishes the new record file through the event aggregator before the permission
                // check, so subscribers receive it even if recording never starts.
                eventAggregator.GetEvent<ActivityNotifierEvent>().Publish(recordFile);

                // ensure permissions to see attributes
                var readAccessPermission = true;
                // Checks read permission for every register of the record file at the current
                // access level. If one fails, the name of the failing attribute is logged and
                // shown to the user, start is re-enabled, and the thread is never started.
                if (!dataService.Database.ConfirmAllAttributesAreReadableWritableForAccessLevel(accessLevelService.CurrentAccess, readAccessPermission, recordFile.Registers, false, out var missingPermissionAttribute))
                {
                    LogFile.LogWarning(function, missingPermissionAttribute);
                    UserMessageService.ShowAccessLevelError(AccessLevelOperation.RECORD, missingPermissionAttribute, groupOfParameters, accessLevelService.CurrentAccess);
                    IsStartEnabled = true;
                }
                else
                {
                    // threadStartSuccessful becomes true only here, from the record file's Start
                    // result.
                    threadStartSuccessful = recordFile.Start();
                }
            }
            catch (Exception ex)
            {
                var errorMsg = "Error Recording Log File";
                LogFile.LogError(function, errorMsg, ex, true);
            }

            // This overrides the recordingActive value copied in earlier. Only a successful Start
            // leaves IsActive true. After a failed permission check or an exception, start is
            // enabled and stop is disabled.
            ApplicationService.DataLoggingDetails.IsActive = threadStartSuccessful;
            IsStopEnabled = ApplicationService.DataLoggingDetails.IsActive;
            IsStartEnabled = !ApplicationService.DataLoggingDetails.IsActive;
            applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
        }

        private Task OnStopRecording()
        {
            // start new thread to wait for other thread to complete
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.RECORDING_STOP);
                    // Stop is disabled first so it cannot be requested twice while the wait is in
                    // progress.
                    IsStopEnabled = false;

                    // attempt to stop recording thread
                    recordFile.stopRequested = true;
                    while (recordFile.CheckIfThreadIsDone() == false)
                    {
                        clsConfig.Wait(10);
                    }

                    // attempt to cancel from device to pull pipelined data
                    recordOperationsService.CancelFromDeviceAndWriteToExportFile();
                    ApplicationService.DataLoggingDetails.IsActive = false;
                    IsStartEnabled = true;
                }
                catch (Exception ex)
                {
                    var errorMsg = "Error Waiting for Recording to Finish, Phase I";
                    LogFile.LogError(function, errorMsg, ex);
                }

                try
                {
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.RECORDING_STOP, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
                catch (Exception ex)
                {
                    var errorMsg = "Error Waiting for Recording to Finish, Phase II";
                    LogFile.LogError(function, errorMsg, ex);
                }
            });
        }

        /// <summary>
        /// Runs the attribute export inside Task.Factory.StartNew. ExportAttributesWrapper catches
        /// its own exceptions, so the device-event export and the final notify still run after a
        /// failed export.
        /// </summary>
        private Task OnExportAttributes()
        {
            // start new thread to process attributes
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.EXPORT);
                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    ExportAttributesWrapper();
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.EXPORT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
                catch (Exception ex)
                {
                    var errorMsg = "Error Exporting Attributes";
                    LogFile.LogError(function, errorMsg, ex);
                }
            });
        }

        /// <summary>
        /// Exports device attributes to a new export file, but only when no logging activity is
        /// flagged.
        /// </summary>
        private void ExportAttributesWrapper()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            try
            {
                // ensure we are not in recording mode
                if (ApplicationService.DataLoggingDetails.IsActive == false)
                {
                    // Sets IsActive before exporting, so recording and waveform starts refuse to
                    // run while the export is in progress. This method does not clear the flag
                    // afterwards.
                    ApplicationService.DataLoggingDetails.IsActive = true;
                    // Unlike the recording path, no folder is passed here, only string.Empty.
                    var fileName = ApplicationService.GetOutputFilename(FileTypeEnum.EXPORT_FILE, string.Empty);
                    recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(fileName, true, false, FileTypeEnum.EXPORT_FILE, false);
                }
            }
            catch (Exception ex)
            {
                var errorMsg = "Error Exporting Attributes";
                LogFile.LogError(function, errorMsg, ex);
            }
        }

        /// <summary>
        /// Builds a text report of the attribute database and opens it. The database must be
        /// non-null and loaded; otherwise only a warning is logged and no file is produced.
        /// </summary>
        private Task OnTestAttributeDatabase()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(function);
            return Task.Factory.StartNew(() =>
            {
                // produce ATTRIBUTE TEST FILE
                var logMessage = "";
                var returnFileName = "";
                try
                {
                    // ensure the database is loaded
                    if (dataService.Database == null)
                    {
                        LogFile.LogWarning(function, "Error: Unable to Load Attribute Database");
                    }
                    else if (dataService.Database.IsLoaded == false)
                    {
                        LogFile.LogWarning(function, "Error: Attribute Database Required and Cannot be Loaded");
                    }
                    else
                    {
                        returnFileName = "";
                        var Report = new List<string>();
                        // Seven columns are checked in this order. A failure for one column adds
                        // an error line and moves on to the next, so a single bad column does not
                        // stop the report.
                        var parseAttributeList = new[] { AttributeItem.ACCESS_LEVEL, AttributeItem.PICK_LIST, AttributeItem.TAG_SET, AttributeItem.MFG_WRITE_STATE, AttributeItem.SIM_DEFAULT, AttributeItem.SIM_TYPE, AttributeItem.SIM_RANGE };
                        foreach (var parseAttribute in parseAttributeList)
                        {
                            if (!dataService.Database.GenerateAttributeColumnReport(parseAttribute, dataService.Database, false, out var attributeReportStrings, out var reportErrors))
                            {
                                logMessage = "Error: Unable to process Attribute Database, Column: " + parseAttribute;
                                LogFile.LogWarning(function, logMessage);
                                Report.Add(logMessage);
                            }
                            else
                            {
                                // The banner is added only while the report is still empty, so it
                                // appears at most once. Later columns append their strings
                                // directly after it.
                                if (Report.Count == 0)
                                {
                                    Report.Add(new string('*', 70));
                                    Report.Add(" ");
                                    Report.Add("     ATTRIBUTE DATABASE TEST REPORT     ");
                                    Report.Add(" ");
                                    Report.Add(new string('*', 70));
                                }

                                Report.AddRange(attributeReportStrings);
                            }
                        }

                        // write out file and open for user
                        if (Report.Count > 0)
                        {
                            if (!clsConfig.CreateTemporaryFileInTEMP(".txt", out returnFileName))
                            {
                                LogFile.LogWarning(function, "Error Creating Attribute Database Analysis Report File, Cannot continue..");
                            }
                            else
                            {
                                clsConfig.WriteListStringToFile(Report, returnFileName);
                                clsConfig.ShellFile(returnFileName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var errorMsg = "Unable to Process Function to Generate Attribute Database Analysis Report File";
                    LogFile.LogError(function, errorMsg, ex);
                }
            });
        }

        /// <summary>
        /// Follows the same steps as OnStartRecording, including the early returns that skip the
        /// final state update. The differences are a fixed 0.1 interval, no two-minute averaging,
        /// UseHex set to false, and a single waveform attribute read WaveformSequenceReadCount
        /// times.
        /// </summary>
        private async Task OnDownloadWaveform()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var threadStartSuccessful = false;

            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.RECORDING_STOP);

                if (ApplicationService.DataLoggingDetails.IsActive)
                {
                    LogFile.LogWarning(function, "Cannot Start Recording, Recording Log is already active.");
                    return;
                }

                if (!communicationService.Communication.IsConnected)
                {
                    LogFile.LogWarning(function, "Cannot Start Recording, Device is not connected.");
                    return;
                }

                IsStartEnabled = false;
                IsStopEnabled = false;
                ApplicationService.VerifyLogFolder();

                // save the data logging details to file
                await ApplicationService.SaveDetailsAsync(CancellationToken.None);

                var outputFilename = ApplicationService.GetOutputFilename(FileTypeEnum.RECORDING_FILE, ApplicationService.DataLoggingFileDetails.FilePath);
                var recordingActive = false;
                var groupOfParameters = ApplicationService.DataLoggingDetails.RecordAllAttributes ? "Record All Attributes" : ApplicationService.DataLoggingDetails.ExportSelectedAttributes ? "Record Selected Attributes" : $"Record Tag '{ApplicationService.DataLoggingDetails.RecordTag}' Attributes";

                // Set up Communications Log to bind to the File being logged
                clsGlobals.CommsLogInUse = new CommunicationsLog(ApplicationService.DeviceDetails.FirmwareVersion, communicationService.Communication.msDefaultCommunicationsInfo, groupOfParameters, UserMessageService);

                // unsubscribe from the previous recording file
                if (recordFile != null)
                {
                    recordFile.ActivityHandler -= OnActivityHandler;
                }

                // start a new data logging file thread
                var logInterval = 0.1f;
                // The period is WaveformSequenceCount times 0.1, truncated to an int. For example,
                // 25 gives 2.5, which becomes 2, and 5 gives 0.5, which becomes 0.
                var sequenceCount = (int)(ApplicationService.DataLoggingDetails.WaveformSequenceCount * logInterval);
                // A computed period below 2 is raised to 1, so the record file always receives a
                // period of at least 1.
                recordFile = new clsRecordFile(outputFilename, logInterval, sequenceCount > 1 ? sequenceCount : 1, false, communicationService.Communication, ApplicationService.DataLoggingDetails.OpenAfterRecordingComplete, ApplicationService.DataLoggingDetails.ShowCommunicationInfo, ref recordingActive, accessLevelService.CurrentAccess, dataService);
                recordFile.UseHex = false;
                {
                    recordFile.ActivityHandler += OnActivityHandler;
                }
                ApplicationService.DataLoggingDetails.IsActive = recordingActive;

                // copy list of parameters to record
                recordFile.RecordingAttributesSelectedGroup = ApplicationService.RecordAttributeGroup;
                // Only the configured waveform attribute is recorded, and the permission check
                // below covers just the registers for it.
                recordFile.SetListOfAttributes(new[] { ApplicationService.DataLoggingDetails.WaveformAttribute }, ApplicationService.DataLoggingDetails.WaveformSequenceReadCount);

                eventAggregator.GetEvent<ActivityNotifierEvent>().Publish(recordFile);

                // ensure permissions to see attributes
                var readAccessPermission = true;
                if (!dataService.Database.ConfirmAllAttributesAreReadableWritableForAccessLevel(accessLevelService.CurrentAccess, readAccessPermission, recordFile.Registers, false, out var missingPermissionAttribute))
                {
                    LogFile.LogWarning(function, missingPermissionAttribute);
                    UserMessageService.ShowAccessLevelError(AccessLevelOperation.RECORD, missingPermissionAttribute, groupOfParameters, accessLevelService.CurrentAccess);
                    IsStartEnabled = true;
                }
                else
                {
                    threadStartSuccessful = recordFile.Start();
                }
            }
            catch (Exception ex)
            {
                var errorMsg = "Error Recording Log File";
                LogFile.LogError(function, errorMsg, ex, true);
            }

            // As in OnStartRecording, IsActive and the two command flags follow only the result of
            // Start.
            ApplicationService.DataLoggingDetails.IsActive = threadStartSuccessful;
            IsStopEnabled = ApplicationService.DataLoggingDetails.IsActive;
            IsStartEnabled = !ApplicationService.DataLoggingDetails.IsActive;
            applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
        }

        /// <summary>
        /// Starts the data-log transfer only when ExportPath is non-empty and names an existing
        /// directory. Otherwise a warning is logged. If the controller is null, nothing happens and
        /// no message is logged.
        /// </summary>
        private async Task OnDownloadDataLog()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (!string.IsNullOrEmpty(Details.ExportPath) && Directory.Exists(Details.ExportPath))
            {
                if (dataLogTransferController != null)
                {
                    await dataLogTransferController.Begin();
                }
            }
            else
            {
                LogFile.LogWarning(function, "Export path not valid.");
            }
        }

        /// <summary>
        /// Awaits cancellation of the transfer when a controller exists, and otherwise returns at
        /// once.
        /// </summary>
        private async Task OnStopDownloadDataLog()
        {
            if (dataLogTransferController != null)
            {
                await dataLogTransferController.Cancel();
            }
        }
    }
}
