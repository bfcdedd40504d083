/*
 * Holds the GUI's shared application state: the settings and detail view models that screens bind
 * to, their saving and loading through the resource utility, and the creation of device
 * communication objects. The constructor resolves the heavier detail view models from the
 * container, registers seven file and connection detail objects as observers of ApplicationStates,
 * and starts a background loop that raises OnUpdate about twice a second. Export, record and
 * stream choices live as flags on the data logging and stream detail view models. The three
 * attribute group properties turn those flags into AttributeGroupSelection values, and both
 * GetOutputFilename and GetListOfAttributesToOutput read them. GetInstance picks a simulated or
 * real serial port from the connection mode and wraps it in the communication class.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Simulation.Communication.Port;

using DiagnosticGui.Communication;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Details;

#endregion
namespace DiagnosticGui.Service
{
    /// <seealso>
    ///     <cref>Prism.Mvvm.BindableBase</cref>
    /// </seealso>
    /// <seealso>
    ///     <cref>DiagnosticGui.Service.Abstract.IApplicationService</cref>
    /// </seealso>
    /// <seealso>
    ///     <cref>Diagnostic.Common.Factory.IFactory&lt;T&gt;</cref>
    /// </seealso>
    /// <seealso>
    ///     <cref>
    /// Diagnostic.Common.Observer.Abstract.IObserverNotifier&lt;DiagnosticGui.Constants.ApplicationStates&gt;
    /// </cref>
    /// </seealso>
    public class ApplicationService : BindableBase, IApplicationService, IFactory<Task<IDeviceCommunication>>,
                                      IObserverNotifier<ApplicationStates>
    {
        #region Fields

        /// <summary>
        /// Reads and writes the persisted settings of each detail view model, and formats folder
        /// paths for output files.
        /// </summary>
        private readonly IResourceUtil                     resourceUtil;
        /// <summary>
        /// Holds the attribute database that the simulation path loads and that the attribute list
        /// methods query.
        /// </summary>
        private readonly IDataService                      dataService;
        private readonly IWindowService                    windowService;
        private readonly IDemandLoaderServices             loaderServices;
        private readonly IUserMessageService               userMessageService;
        private readonly IAccessLevelService               accessLevelService;
        private readonly IEventAggregator                  eventAggregator;
        /// <summary>
        /// Observers told of application state changes, kept in subscription order; Subscribe keeps
        /// out duplicates by Equals.
        /// </summary>
        private readonly IList<INotified<ApplicationStates>> observers = new List<INotified<ApplicationStates>>();
        /// <summary>
        /// Saved after the detail view model settings in SaveDetails, and loaded after them in
        /// LoadDetailsAsync.
        /// </summary>
        private readonly IDataManager                      dataManager;

        #endregion

        #region Properties

        /// <summary>
        /// Raised about every half second from the background worker thread started in the
        /// constructor, with null event args; handlers that touch WPF objects must dispatch to the
        /// UI thread themselves.
        /// </summary>
        public EventHandler OnUpdate { get; set; }
        public EventHandler<MouseButtonEventArgs> OnMouseDown { get; set; }
        public EventHandler<KeyEventArgs>         OnKeyDown   { get; set; }

        public EventHandler<bool>        LogWindowVisibilityChanged { get; set; }
        public EventHandler<WindowState> MainWindowStateChanged     { get; set; }
        public EventHandler<RoutedEventArgs>    LostFocus           { get; set; }
        public EventHandler<EventArgs>          LocationChanged     { get; set; }
        /// <summary>
        /// Resolved from the container in the constructor, like the other get-only detail view
        /// models without an initializer; its export and record flags back ExportAttributeGroup and
        /// RecordAttributeGroup.
        /// </summary>
        public DataLoggingDetailsViewModel      DataLoggingDetails  { get; }
        public MultipointDetailsViewModel       MultipointDetails   { get; }
        public MultipointDetailsMPEViewModel    MultipointDetailsMPE   { get; }
        public StreamDetailsViewModel           StreamDetails          { get; }
        public LiveDetailsViewModel             LiveDetails            { get; }
        public FieldCharacterizationDetailsViewModel FieldCharacterizationDetails { get; }
        public ElbowCorrectionDetailsViewModel ElbowCorrectionDetails { get; }
        public PipeConfigDetailsViewModel      PipeConfigDetails      { get; }
        public AuxIODetailsViewModel           AuxIODetails           { get; }
        public LiveRawDetailsViewModel         LiveRawDetails         { get; }
        public bool               CalibrationActive  { get; set; }
        public bool               IsBusy             { get; set; }
        public WindowState        WindowState        { get; set; }


        /// <summary>
        /// Maps the three export flags to one selection. The getter tests ALL before
        /// SELECTED_BY_CONTROL, so if both flags are true it reports ALL, and with neither true it
        /// reports SELECTED_BY_TAG.
        /// </summary>
        public AttributeGroupSelection ExportAttributeGroup
        {
            get
            {
                if (DataLoggingDetails.ExportAllAttributes) return AttributeGroupSelection.ALL;

                if (DataLoggingDetails.ExportSelectedAttributes) return AttributeGroupSelection.SELECTED_BY_CONTROL;

                // Default = ExportTaggedAttributes
                return AttributeGroupSelection.SELECTED_BY_TAG;
            }
            set
            {
                // The setter only raises the flag for the chosen value, and any value other than
                // ALL and SELECTED_BY_CONTROL selects tagged export. It does not clear the other
                // two flags itself, so if they stay set, the getter's order decides what is read
                // back.
                switch (value)
                {
                    case AttributeGroupSelection.ALL:
                        DataLoggingDetails.ExportAllAttributes = true;
                        break;

                    case AttributeGroupSelection.SELECTED_BY_CONTROL:
                        DataLoggingDetails.ExportSelectedAttributes = true;
                        break;

                    default:
                        DataLoggingDetails.ExportTaggedAttributes = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as ExportAttributeGroup, but over the record flags.
        /// GetOutputFilename reads it for the Log prefix, and GetListOfAttributesToOutput uses it
        /// as the default selection.
        /// </summary>
        public AttributeGroupSelection RecordAttributeGroup
        {
            get
            {
                if (DataLoggingDetails.RecordAllAttributes) return AttributeGroupSelection.ALL;

                if (DataLoggingDetails.RecordSelectedAttributes) return AttributeGroupSelection.SELECTED_BY_CONTROL;

                // Default
                return AttributeGroupSelection.SELECTED_BY_TAG;
            }
            set
            {
                switch (value)
                {
                    case AttributeGroupSelection.ALL:
                        DataLoggingDetails.RecordAllAttributes = true;
                        break;

                    case AttributeGroupSelection.SELECTED_BY_CONTROL:
                        DataLoggingDetails.RecordSelectedAttributes = true;
                        break;

                    default:
                        DataLoggingDetails.RecordTaggedAttributes = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Streaming has only two choices: the getter never returns ALL, and setting either ALL or
        /// SELECTED_BY_TAG sets StreamAttributeTag. Stream output therefore uses either the
        /// register selection or a tag.
        /// </summary>
        public AttributeGroupSelection StreamAttributeGroup
        {
            get
            {
                if (StreamDetails.StreamSelectedAttributes) return AttributeGroupSelection.SELECTED_BY_CONTROL;

                return AttributeGroupSelection.SELECTED_BY_TAG;
            }
            set
            {
                if (value == AttributeGroupSelection.SELECTED_BY_CONTROL)
                    StreamDetails.StreamSelectedAttributes = true;
                else
                    StreamDetails.StreamAttributeTag = true;
            }
        }


        /// <summary>
        /// AttributesFileDetails supplies the database path that the simulation port loads and that
        /// ViewFile opens for the attribute database type.
        /// </summary>
        public StateFileInputDetailsViewModel AttributesFileDetails { get; } = new StateFileInputDetailsViewModel("Connect");


        public StateFileInputDetailsViewModel FirmwareFileDetails { get; } = new StateFileInputDetailsViewModel("Firmware");

        public StateFileInputDetailsViewModel FirmwareEncryptedFileDetails { get; } =
            new StateFileInputDetailsViewModel("FirmwareEncrypted");


        public StateFileInputDetailsViewModel StreamFileDetails { get; } = new StateFileInputDetailsViewModel("Stream");


        public ScriptFileInputDetailsViewModel TerminalFileDetails { get; } =
            new ScriptFileInputDetailsViewModel("Terminal");


        /// <summary>
        /// DataLoggingFileDetails.FilePath is the output folder for the MPC, field
        /// characterization, elbow and stream files. VerifyLogFolder resets it together with
        /// StreamFileDetails.FilePath.
        /// </summary>
        public StateFileInputDetailsViewModel DataLoggingFileDetails { get; } =
            new StateFileInputDetailsViewModel("DataLogging");

        public StateFileInputDetailsViewModel MultipointFileDetails { get; } =
            new StateFileInputDetailsViewModel("Multipoint");


        /// <summary>
        /// DeviceDetails.SerialNumber goes into generated output filenames, and its FirmwareVersion
        /// is passed to the simulation database load.
        /// </summary>
        public DeviceDetailsViewModel DeviceDetails { get; } = new DeviceDetailsViewModel();

        public FirmwareStateDetailsViewModel FirmwareDetails { get; } = new FirmwareStateDetailsViewModel();


        /// <summary>
        /// ConnectionDetails supplies Mode, BaudRate and the read and write timeouts, in seconds,
        /// for the port built by GetSerialPortInstance.
        /// </summary>
        public ConnectionDetailsViewModel ConnectionDetails { get; } = new ConnectionDetailsViewModel();

        public ManufacturingDetailsViewModel ManufacturingDetails { get; } = new ManufacturingDetailsViewModel();


        /// <summary>
        /// LogRegisterDetails and StreamRegisterDetails hold the per-control attribute selections
        /// that are read when the group is SELECTED_BY_CONTROL.
        /// </summary>
        public LogRegisterDetailsViewModel LogRegisterDetails { get; } = new LogRegisterDetailsViewModel();

        public StreamRegisterDetailsViewModel StreamRegisterDetails { get; } = new StreamRegisterDetailsViewModel();

        public LiveF4600DetailsViewModel LiveF4600Details { get; } = new LiveF4600DetailsViewModel();

        #endregion

        #region Methods

        /// <summary>
        /// Stores the dependencies first, then resolves the container-built detail view models,
        /// then subscribes the observers. The background update loop starts last, so OnUpdate
        /// handlers attached after construction miss only the ticks that already ran.
        /// </summary>
        public ApplicationService
        (IResourceUtil      resourceUtil,
         IDataService       dataService,
         IWindowService     windowService,
         IDemandLoaderServices  loaderServices,
         IUserMessageService    userMessageService,
         IAccessLevelService    accessLevelService,
         IContainerProvider     containerProvider,
         IEventAggregator       eventAggregator,
         IDataManager           dataManager)
        {
            this.resourceUtil      = resourceUtil;
            this.dataService       = dataService;
            this.loaderServices    = loaderServices;
            this.userMessageService = userMessageService;
            this.accessLevelService = accessLevelService;
            this.windowService = windowService;
            this.eventAggregator   = eventAggregator;
            this.dataManager       = dataManager;

            FieldCharacterizationDetails = containerProvider.Resolve<FieldCharacterizationDetailsViewModel>();
            MultipointDetails     = containerProvider.Resolve<MultipointDetailsViewModel>();
            MultipointDetailsMPE        = containerProvider.Resolve<MultipointDetailsMPEViewModel>();
            DataLoggingDetails         = containerProvider.Resolve<DataLoggingDetailsViewModel>();
            StreamDetails              = containerProvider.Resolve<StreamDetailsViewModel>();
            LiveDetails                = containerProvider.Resolve<LiveDetailsViewModel>();
            ElbowCorrectionDetails     = containerProvider.Resolve<ElbowCorrectionDetailsViewModel>();
            PipeConfigDetails          = containerProvider.Resolve<PipeConfigDetailsViewModel>();
            AuxIODetails               = containerProvider.Resolve<AuxIODetailsViewModel>();
            LiveRawDetails             = containerProvider.Resolve<LiveRawDetailsViewModel>();

            // Seven detail objects are registered here as observers of ApplicationStates;
            // MultipointFileDetails and the container-resolved view models are not subscribed
            // here.
            Subscribe(AttributesFileDetails);
            Subscribe(FirmwareEncryptedFileDetails);
            Subscribe(FirmwareFileDetails);
            Subscribe(StreamFileDetails);
            Subscribe(ConnectionDetails);
            Subscribe(TerminalFileDetails);
            Subscribe(DataLoggingFileDetails);

            // The worker runs OnApplicationUpdate on a thread-pool thread, and that loop has no
            // exit, so the worker never reports completion.
            var worker = new BackgroundWorker();
            worker.DoWork += OnApplicationUpdate;
            worker.RunWorkerAsync();
        }


        /// <summary>
        /// Falls back to the user documents GUI folder when the saved logging folder is not a valid
        /// directory, and points the stream folder at the same place so both outputs move together.
        /// A valid logging folder leaves both paths unchanged, even if the stream folder differs
        /// from it.
        /// </summary>
        public void VerifyLogFolder()
        {
            var thisFunction = MethodBase.GetCurrentMethod().Name;
            if (!clsConfig.IsDirectoryValid(DataLoggingFileDetails.FilePath))
            {
                LogFile.LogWarning(thisFunction,
                                   "Log File Folder changed, OLD:" + DataLoggingFileDetails.FilePath + ", NEW:" +
                                   Path.GetFullPath(clsConfig.UserDocumentsGUIFolder));

                // Path.GetFullPath stores an absolute path, so the logged NEW value and later
                // folder formatting both see the same full path.
                DataLoggingFileDetails.FilePath = Path.GetFullPath(clsConfig.UserDocumentsGUIFolder);

                StreamFileDetails.FilePath = DataLoggingFileDetails.FilePath;
            }
        }


        /// <summary>
        /// Returns the calibration attribute names for the global device type, as a new array on
        /// each call. The first group uses measured time in seconds, pulses and actual flow. F_5500
        /// and F4600_BASE use device and reference flow. The DSP temperature types drop calvolt and
        /// add calflow and caltemp.
        /// </summary>
        public IEnumerable<string> GetMultipointCalibrationAttributes()
        {
            // DeviceType.NONE and any type not listed give an empty list, not an exception.
            switch (clsGlobals.DeviceType)
            {
                case DeviceType.NONE:
                    return Array.Empty<string>();

                case DeviceType.Sigma_8:
                case DeviceType.Sigma_8_MP:
                case DeviceType.Tau_8:
                case DeviceType.Tau_8_MP:
                case DeviceType.Tau_10:
                case DeviceType.Sigma_8_MPE:
                case DeviceType.Tau_DSP:
                case DeviceType.Sigma_DSP:
                    return new[] { "calvolt" ,"caloffset","calgain","calmeasuredtimesec","calmeasuredpulses","calactualflowgpm" };

                // F4600_BASE falls through and shares the F_5500 list.
                case DeviceType.F4600_BASE:
                
                case DeviceType.F_5500:
                    return new[] {"calvolt", "caloffset", "calgain", "calmeasuredtime", "caldeviceflow", "calreferenceflow" };

                case DeviceType.TAU_DSP_TEMP:
                case DeviceType.SIGMA_DSP_TEMP:
                    return new[] { "calflow" ,"caloffset","calgain","calmeasuredtime", "caldeviceflow", "calreferenceflow","caltemp" };

                default:
                    return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Persists each detail view model setting in the same order that LoadDetailsAsync reads
        /// them, then waits for the data manager. SaveDetailsAsync runs this same work on a task.
        /// </summary>
        public void SaveDetails()
        {
            resourceUtil.SaveSetting(ConnectionDetails);
            resourceUtil.SaveSetting(AttributesFileDetails);
            resourceUtil.SaveSetting(FirmwareEncryptedFileDetails);
            resourceUtil.SaveSetting(FirmwareFileDetails);
            resourceUtil.SaveSetting(LogRegisterDetails);
            resourceUtil.SaveSetting(StreamFileDetails);
            resourceUtil.SaveSetting(StreamRegisterDetails);
            resourceUtil.SaveSetting(StreamDetails);
            resourceUtil.SaveSetting(TerminalFileDetails);
            resourceUtil.SaveSetting(DataLoggingFileDetails);
            resourceUtil.SaveSetting(DataLoggingDetails);
            resourceUtil.SaveSetting(MultipointFileDetails);
            resourceUtil.SaveSetting(MultipointDetails);

            // GetResult blocks this thread until the data manager's save ends, and it rethrows a
            // failure as the original exception rather than wrapped in an AggregateException.
            dataManager.Save().GetAwaiter().GetResult();
        }


        /// <summary>
        /// The token is checked only before the task starts; once SaveDetails runs, it is not
        /// observed. Exceptions from SaveDetails surface when the returned task is awaited.
        /// </summary>
        public Task SaveDetailsAsync(CancellationToken token = default)
        {
            return Task.Factory.StartNew(SaveDetails, token);
        }

        /// <summary>
        /// Loads the same settings that SaveDetails writes, in the same order, then the data
        /// manager's data.
        /// </summary>
        public async Task LoadDetailsAsync(CancellationToken token = default)
        {
            // Each load is awaited before the next one starts, so the settings apply one after
            // another in a fixed sequence.
            await resourceUtil.LoadSettingAsync(ConnectionDetails);
            await resourceUtil.LoadSettingAsync(AttributesFileDetails);
            await resourceUtil.LoadSettingAsync(FirmwareEncryptedFileDetails);
            await resourceUtil.LoadSettingAsync(FirmwareFileDetails);
            await resourceUtil.LoadSettingAsync(LogRegisterDetails);
            await resourceUtil.LoadSettingAsync(StreamFileDetails);
            await resourceUtil.LoadSettingAsync(StreamRegisterDetails);
            await resourceUtil.LoadSettingAsync(StreamDetails);
            await resourceUtil.LoadSettingAsync(TerminalFileDetails);
            await resourceUtil.LoadSettingAsync(DataLoggingFileDetails);
            await resourceUtil.LoadSettingAsync(DataLoggingDetails);
            await resourceUtil.LoadSettingAsync(MultipointFileDetails);
            await resourceUtil.LoadSettingAsync(MultipointDetails);
            await dataManager.Load();
        }

        /// <summary>
        /// An object equal to one already in the list is ignored. Subscribing again an object the
        /// constructor already added leaves a single entry, and Notify updates it once.
        /// </summary>
        public void Subscribe(INotified<ApplicationStates> notified)
        {
            if (!observers.Any(x => x.Equals(notified))) observers.Add(notified);
        }

        /// <summary>
        /// Removing an object that was never subscribed does nothing.
        /// </summary>
        public void Unsubscribe(INotified<ApplicationStates> notified)
        {
            if (observers.Any(x => x.Equals(notified))) observers.Remove(notified);
        }

        /// <summary>
        /// Calls Update on each observer in subscription order, on the caller's thread. An observer
        /// that subscribes or unsubscribes from inside Update changes the list during the foreach,
        /// and the List enumerator then throws InvalidOperationException.
        /// </summary>
        public void Notify(ApplicationStates state)
        {
            foreach (var notified in observers) notified.Update(state);
        }

        /// <summary>
        /// Reads ConnectionDetails.Mode at call time and awaits the matching port. It then wraps
        /// that port in a new communication object, so each call builds a fresh port and a fresh
        /// communication object.
        /// </summary>
        public async Task<IDeviceCommunication> GetInstance(params object[] parameters)
        {
            return new clsCommunications(await GetSerialPortInstance(ConnectionDetails.Mode), 255, userMessageService,
                                         accessLevelService,
                                         dataService,
                                         eventAggregator);
        }


        #region Shell Methods
        /// <summary>
        /// Opens a file with the shell after checking that it exists; otherwise it tells the user
        /// through the message service, using the text for that type chosen below.
        /// </summary>
        public void ViewFile(FileTypeEnum eFileType, string stringOptionalFileToShow = "")
        {
            var function = MethodBase.GetCurrentMethod().Name;

            var fileToShow    = "";
            var error         = "";

            // RECORDING_FILE, STREAMING_FILE and EXPORT_FILE show the path the caller passes; the other types
            // show a configured path.
            switch (eFileType)
            {
                case FileTypeEnum.RECORDING_FILE:
                case FileTypeEnum.STREAMING_FILE:
                    fileToShow = stringOptionalFileToShow;
                    error      = "CSV Recording/Streaming File does not exist";
                    break;

                case FileTypeEnum.APPLICATION_LOG_FILE:
                    fileToShow = clsConfig.GetApplicationLogFilePath();
                    error      = "Application Log File does not exist";
                    break;

                case FileTypeEnum.EXPORT_FILE:
                    fileToShow = stringOptionalFileToShow;
                    error      = "CSV Log Export File does not exist";
                    break;

                case FileTypeEnum.EXCEL_DATABASE_FILE:
                    fileToShow = AttributesFileDetails.FilePath;
                    error      = "Attribute Database File does not exist";
                    break;

                case FileTypeEnum.EXCEL_FIRMWARE_DATABASE_FILE:
                    fileToShow = FirmwareFileDetails.FilePath;
                    error      = "BootLoader Attribute Database File does not exist";
                    break;

                case FileTypeEnum.FIRMWARE_ENCRYPTED_FILE:
                    fileToShow = FirmwareEncryptedFileDetails.FilePath;
                    error      = "Encrypted Firmware File does not exist";
                    break;

                case FileTypeEnum.TERMINAL_SCRIPT_FILE:
                    fileToShow = TerminalFileDetails.FilePath;
                    error      = "Terminal Script File does not exist";
                    break;

                // An unknown type logs a warning and shows a message box, then still goes on to
                // the existence check with fileToShow left as initialized.
                default:
                    var errorText =
                        "Error: " + MethodBase.GetCurrentMethod().Name + " File Enum Not Implemented: " +
                        eFileType;
                    LogFile.LogWarning(function, errorText);
                    MessageBox.Show(errorText);
                    break;
            }

            if (clsConfig.IsFileValid(fileToShow))
            {
                LogFile.LogInfo("Opening " + fileToShow);
                clsConfig.ShellFile(fileToShow);
            }
            else
            {
                // The missing-file message receives both the path that was tried and the text for
                // that type.
                userMessageService.ShowFileDoesNotExist(fileToShow, error);
            }
        }


        /// <summary>
        /// Builds the full path of a CSV output file. Each case picks the folder, a name prefix
        /// and, when the matching prompt flag is set, a name typed by the user; the common tail
        /// then assembles the name. Example: RECORDING_FILE with the tag group, RecordTag "flow",
        /// serial "12345" and PromptForExportFilename false gives
        /// "Log.Tag-flow_12345.yyyyMMdd_HHmmss.csv" in the formatted folder.
        /// </summary>
        public string GetOutputFilename(FileTypeEnum eFileType, string stringFolder = "")
        {
            var function = MethodBase.GetCurrentMethod().Name;

            var userRequestedFilename = "";
            var filePrefix    = "";
            // One timestamp is taken here, so the prompt hints and the final name show the same
            // second.
            var now           = DateTime.Now;

            switch (eFileType)
            {
                //Only Export File



                case FileTypeEnum.MPC_EXPORT_BOTH_MPC_TABLES_TO_FILE:
                    // Export and stream types always write into the data logging folder and ignore
                    // the stringFolder argument. Only RECORDING_FILE, EXPORT_FILE, LOG_EXPORT_BEFORE_INIT_FILE and
                    // LOG_EXPORT_BEFORE_RELOAD_FILE format the folder the caller passes.
                    stringFolder = resourceUtil.FormatFolderPath(DataLoggingFileDetails.FilePath);
                    // No prompt is shown for this type, so the user part of the name stays unset.
                    filePrefix   =  "Export.MPC.All";
                    break;

                case FileTypeEnum.MPC_EXPORT_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(DataLoggingFileDetails.FilePath);
                    filePrefix   =  "Export.MPC";

                    // The text that PromptForInput returns becomes the user part of the name; the
                    // hint shows the generated prefix-plus-timestamp pattern.
                    if (DataLoggingDetails.PromptForExportFilename)
                        userRequestedFilename = windowService.PromptForInput("Enter the Filename for the MPC Export file:" +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "If you leave this blank it will be named: " +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "  " + filePrefix + "." +
                                                                        now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                        "Enter MPC Export Filename");
                    break;

                case FileTypeEnum.FIELDCHAR_EXPORT_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(DataLoggingFileDetails.FilePath);
                    filePrefix   =  "Export.FieldChar";

                    if (DataLoggingDetails.PromptForExportFilename)
                        userRequestedFilename = windowService.PromptForInput("Enter the Filename for the Field Characterization Export file:" +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "If you leave this blank it will be named: " +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "  " + filePrefix + "." +
                                                                        now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                        "Enter Field Characterization Export Filename");
                    break;


                case FileTypeEnum.ELBOW_EXPORT_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(DataLoggingFileDetails.FilePath);
                    filePrefix = "Export.Elbow";

                    if (DataLoggingDetails.PromptForExportFilename)
                        userRequestedFilename = windowService.PromptForInput("Enter the Filename for the Elbow Correction Export file:" +
                                                                             Environment.NewLine + Environment.NewLine +
                                                                             "If you leave this blank it will be named: " +
                                                                             Environment.NewLine + Environment.NewLine +
                                                                             "  Export.FieldChar." +
                                                                             now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                             "Enter Elbow Correction Export Filename");
                    break;


                //Streaming and Log File


                case FileTypeEnum.STREAMING_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(DataLoggingFileDetails.FilePath);
                    filePrefix   = "Stream";

                    // The stream prefix follows StreamAttributeGroup, but it takes its tag text
                    // from DataLoggingDetails.RecordTag; with "flow" the prefix is
                    // "Stream.Tag-flow".
                    switch (StreamAttributeGroup)
                    {
                        case AttributeGroupSelection.SELECTED_BY_CONTROL:
                            filePrefix = "Stream.Selected";
                            break;

                        case AttributeGroupSelection.SELECTED_BY_TAG:
                            filePrefix = "Stream.Tag-" + DataLoggingDetails.RecordTag;
                            break;

                        default:
                            filePrefix = "Stream.Selected";
                            break;
                    }

                    // StreamDetails.PromptForExportFilename controls whether this prompt appears.
                    // The tail below chooses between the typed and the generated name by
                    // DataLoggingDetails.PromptForExportFilename.
                    if (StreamDetails.PromptForExportFilename)
                        userRequestedFilename = windowService.PromptForInput("Enter the Filename for the Stream file:" +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "If you leave this blank it will be named: " +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "  Stream." + now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                        "Enter Stream Filename");

                    break;


                // Unlike the types above, RECORDING_FILE formats the folder the caller passes. If
                // the result is blank, it is replaced by UserDataFolder at the end.
                case FileTypeEnum.RECORDING_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(stringFolder);
                    filePrefix   = "Log";

                    // RecordAttributeGroup returns only ALL, SELECTED_BY_CONTROL or
                    // SELECTED_BY_TAG, so ALL reaches the default branch and gives "Log.All".
                    switch (RecordAttributeGroup)
                    {
                        case AttributeGroupSelection.SELECTED_BY_CONTROL:
                            filePrefix = "Log.Selected";
                            break;

                        case AttributeGroupSelection.SELECTED_BY_TAG:
                            filePrefix = "Log.Tag-" + DataLoggingDetails.RecordTag;
                            break;

                        default:
                            filePrefix = "Log.All";
                            break;
                    }

                    // Prompting here uses PromptForRecordingFilename. When that flag is set but
                    // PromptForExportFilename is not, the typed name goes between the prefix and
                    // the serial, e.g. "Log.All_run1_12345.yyyyMMdd_HHmmss.csv".
                    if (DataLoggingDetails.PromptForRecordingFilename)
                        userRequestedFilename = windowService.PromptForInput("Enter the Filename for the Log file:" +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "If you leave this blank it will be named: " +
                                                                        Environment.NewLine + Environment.NewLine +
                                                                        "  Log." + now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                        "Enter Log Filename");
                    break;


                case FileTypeEnum.EXPORT_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(stringFolder);
                    filePrefix   = "Export";

                    if (DataLoggingDetails.PromptForExportFilename)
                    {
                        // Seeds the user part with serial number plus timestamp, so the name is
                        // already set if the reply is not taken.
                        userRequestedFilename = DeviceDetails.SerialNumber + "." +
                                                now.ToString("yyyyMMdd_HHmmss") + ".csv";


                        var temp = windowService.PromptForInput("Enter the Filename for the Export file:" +
                                                                       Environment.NewLine +
                                                                       Environment.NewLine +
                                                                       "If you leave this blank it will be named: " +
                                                                       Environment.NewLine + Environment.NewLine +
                                                                       "  Export." +
                                                                       now.ToString("yyyyMMdd_HHmmss") + ".csv",
                                                                       "Enter Export Filename");

                        // A reply of zero or one characters keeps the seeded name; anything longer
                        // replaces it.
                        if (temp.Length > 1) userRequestedFilename = temp;
                    }


                    break;


                //Only File

                case FileTypeEnum.LOG_EXPORT_BEFORE_INIT_FILE:
                    // The BeforeInit and BeforeReload types never prompt, and they format the
                    // folder the caller passes.
                    stringFolder = resourceUtil.FormatFolderPath(stringFolder);
                    filePrefix = "Export.BeforeInit";
                    break;

                case FileTypeEnum.LOG_EXPORT_BEFORE_RELOAD_FILE:
                    stringFolder = resourceUtil.FormatFolderPath(stringFolder);
                    filePrefix = "Export.BeforeReload";
                    break;


                // An unknown type logs a warning and informs the user, then continues with no
                // prefix and with the caller's folder left unformatted.
                default:
                    var errorText =
                        "Error: " + function + " File Enum Not Implemented: " + eFileType;
                    LogFile.LogWarning(function, errorText);
                    windowService.ShowMessage("Information",errorText);
                    break;
            }

            // Update file name
            var filename = string.Empty;

            // DataLoggingDetails.PromptForExportFilename decides this branch for every file type.
            // When it is set, the typed name is used alone, without prefix, serial or timestamp.
            if (DataLoggingDetails.PromptForExportFilename)
            {
                filename += userRequestedFilename;
            }
            else
            {
                filename = filePrefix + "_";
                // In the generated branch, a typed name is added only if a prompt ran under
                // another flag, such as PromptForRecordingFilename.
                if (userRequestedFilename.Length > 0) filename += userRequestedFilename + "_";

                filename += DeviceDetails.SerialNumber + "." + now.ToString("yyyyMMdd_HHmmss");
            }


            // The extension is appended before invalid characters are removed, so sanitizing sees
            // the whole name; the folder is not passed through it.
            filename += ".csv";
            filename =  clsConfig.RemoveInvalidFileNamePathCharacters(filename);

            //Reset folder to user document if it is null or empty.
            if (string.IsNullOrEmpty(stringFolder) || string.IsNullOrWhiteSpace(stringFolder))
            {
                stringFolder = clsConfig.UserDataFolder;
            }

            return Path.Combine(stringFolder, filename);
        }


        /// <summary>
        /// Chooses the attribute names written for a recording, export or stream. The file type
        /// picks which group, tag and error key apply. The group then decides whether names come
        /// from the whole database, from the tag, or from the per-control register selection.
        /// </summary>
        public IEnumerable<string> GetListOfAttributesToOutput(FileTypeEnum fileType)
        {
            var thisFunction = MethodBase.GetCurrentMethod().Name;

            var attributesToOutput = new List<string>();
            var fileTypeName   = string.Empty;

            try
            {
                // Default selection for logging
                var selection    = RecordAttributeGroup;
                // Types other than RECORDING_FILE, EXPORT_FILE and STREAMING_FILE keep these recording settings.
                var tagToLookup       = DataLoggingDetails.RecordTag;
                // This key goes to clsConfig.OutputFunction when the tag group is chosen but the
                // tag is empty.
                var missingTagError   = "ERROR_NO_RECORD_TAG_SELECTED";

                switch (fileType)
                {
                    case FileTypeEnum.RECORDING_FILE:
                        fileTypeName  = "Recording";
                        selection     = RecordAttributeGroup;
                        tagToLookup   = DataLoggingDetails.RecordTag;
                        missingTagError  = "ERROR_NO_RECORD_TAG_SELECTED";
                        break;

                    case FileTypeEnum.EXPORT_FILE:
                        fileTypeName = "Export";
                        selection    = ExportAttributeGroup;
                        tagToLookup  = DataLoggingDetails.ExportTag;
                        missingTagError = "ERROR_NO_EXPORT_TAG_SELECTED";
                        break;

                    case FileTypeEnum.STREAMING_FILE:
                        fileTypeName = "Stream";
                        selection    = StreamAttributeGroup;
                        tagToLookup  = StreamDetails.StreamTag;
                        missingTagError = "ERROR_NO_STREAM_TAG_SELECTED";
                        break;
                }

                // For streaming, StreamAttributeGroup never yields ALL, so streams use either the
                // tag list or StreamRegisterDetails.
                switch (selection)
                {
                    case AttributeGroupSelection.ALL:
                        attributesToOutput = dataService.Database.GetListOfAllAttributes();
                        break;

                    case AttributeGroupSelection.SELECTED_BY_TAG:
                        // The tag is lowercased before lookup, e.g. "Flow" is looked up as "flow".
                        // A missing tag reports the error key and leaves the list empty, which
                        // also triggers the warning below.
                        if (string.IsNullOrEmpty(tagToLookup))
                            clsConfig.OutputFunction(missingTagError, false);
                        else
                            attributesToOutput = dataService.Database.GetListOfAttributesForTag(tagToLookup.ToLower());

                        break;

                    default:
                        // SELECTED_BY_CONTROL takes the property values of the register detail
                        // view model that matches the output type.
                        if (fileType == FileTypeEnum.STREAMING_FILE)
                            attributesToOutput.AddRange(StreamRegisterDetails.GetPropertyValues());
                        else
                            attributesToOutput.AddRange(LogRegisterDetails.GetPropertyValues());

                        break;
                }
            }
            catch (Exception e)
            {
                // The failure is logged and not rethrown. The method goes on with whatever list
                // was assigned before the exception, so callers get a result rather than the
                // exception.
                var msg = "Error Building List of " + fileTypeName + " Attributes";
                LogFile.LogError(thisFunction, msg, e);
            }

            // The count is taken before filtering, so a list holding only nulls or default-value
            // entries yields an empty result without this warning. The filtered sequence returned
            // below is evaluated lazily over this list.
            if (attributesToOutput.Count == 0)
            {
                var msg = "Failure Initializing " + fileTypeName + ": No Attributes are selected for " +
                          fileTypeName + ", Cannot continue..";

                LogFile.LogWarning(thisFunction, msg);
            }


            // Verify all text in the list is NOT the Default attribute and NOT null
            return attributesToOutput.Where(x => x != null && !x.Equals(Constant.DefaultValue));
        }

        #endregion
        #endregion
        #region Private Methods

        /// <summary>
        /// Runs on the worker thread for the life of the process. BackgroundWorker uses a
        /// thread-pool background thread, so the loop ends only when the process exits.
        /// </summary>
        private void OnApplicationUpdate(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // The null-conditional reads the delegate once per tick, so a handler set or
                // cleared between ticks takes effect on the next one.
                OnUpdate?.Invoke(this, null);

                Thread.Sleep(TimeSpan.FromSeconds(0.5));
            }
        }

        /// <summary>
        /// Returns a simulated port only when the mode is Simulation, a database path is set and
        /// the load leaves a loaded database. Every other case, including any exception during
        /// simulation setup, builds a real serial port wrapper. clsGlobals.IsSimulationActive is
        /// set to match the port returned.
        /// </summary>
        private async Task<ISerialPort> GetSerialPortInstance(Mode mode)
        {
            var function = MethodBase.GetCurrentMethod().Name;

            try
            {
                if (string.IsNullOrEmpty(AttributesFileDetails.FilePath))
                    LogFile.LogWarning("Database file missing!");

                if (mode == Mode.Simulation && !string.IsNullOrEmpty(AttributesFileDetails.FilePath))
                {
                    // An empty firmware version is asked from the user before the database load,
                    // because the load takes the version as an argument.
                    if (string.IsNullOrEmpty(DeviceDetails.FirmwareVersion))
                        DeviceDetails.FirmwareVersion = RequestFirmwareVersion();

                    // Load db and create valid RAM
                    await loaderServices.Load((ILoader) dataService, AttributesFileDetails.FilePath, DeviceDetails.FirmwareVersion);
                    // After the load, the version is replaced by the database's firmware entry
                    // when one exists, so the device details hold that attribute's simulation
                    // default.
                    DeviceDetails.FirmwareVersion           = GetDbFirmwareVersion();

                    if (dataService.Database != null && dataService.Database.IsLoaded)
                    {
                        // Only the baud rate and port name are set on the simulated port; the
                        // timeouts and framing below apply to the real port alone.
                        var simPort = new SerialPortSimulation(ContainerWrapper.Container.Resolve<IDataService>(), ContainerWrapper.Container);
                        simPort.BaudRate = Convert.ToInt32(ConnectionDetails.BaudRate);
                        simPort.PortName = "COM0";
                        clsGlobals.IsSimulationActive = true;
                        return simPort;
                    }
                }
            }
            catch (Exception e)
            {
                var msg = "Error in GetSerialPortInstances";
                LogFile.LogError(function, msg, e);
            }

            // Timeouts are configured in seconds and converted to milliseconds, e.g. a ReadTimeout
            // of 2 gives 2000; the int cast drops any fraction of a millisecond.
            var readTimeOutInMS  = (int) TimeSpan.FromSeconds(ConnectionDetails.ReadTimeout).TotalMilliseconds;
            var writeTimeOutInMS = (int) TimeSpan.FromSeconds(ConnectionDetails.WriteTimeout).TotalMilliseconds;


            // The real port uses 8 data bits, no parity, one stop bit and no handshake. This setup
            // sits outside the try block, so a baud rate that Convert.ToInt32 cannot convert
            // throws to the caller.
            var serialPort = new SerialPortWrapper();
            serialPort.BaudRate = Convert.ToInt32(ConnectionDetails.BaudRate);
            serialPort.Parity = Parity.None;
            serialPort.DataBits = 8;
            serialPort.ReadTimeout = readTimeOutInMS;
            serialPort.WriteTimeout = writeTimeOutInMS;
            serialPort.StopBits = StopBits.One;
            serialPort.Handshake = Handshake.None;
            serialPort.PortName  = "COM0";

            // The flag is cleared here also when Simulation mode falls back to a real port after a
            // missing database or a failed load.
            clsGlobals.IsSimulationActive = false;
            return serialPort;
        }

        /// <summary>
        /// Looks up the firmware attribute in the main database table by key, ignoring case, and
        /// returns its simulation default. A missing key makes FirstOrDefault give a default pair
        /// whose Value is null. In that case, or when no database is loaded, the current device
        /// version is returned with a warning.
        /// </summary>
        private string GetDbFirmwareVersion()
        {
            // Starting from the current value means the fallback keeps whatever the user entered
            // or an earlier load stored.
            var version = DeviceDetails.FirmwareVersion;

            if (dataService.Database != null && dataService.Database.IsLoaded)
            {
                var fwField =
                    dataService.Database.dbMain
                               .FirstOrDefault(x => x.Key.Equals(Constant.FirmwareId,
                                                                 StringComparison.InvariantCultureIgnoreCase))
                               .Value;

                if (fwField != null)
                {
                    version = fwField.simDefault;
                    return version;
                }
            }

            LogFile.LogWarning("Using initial firmware version: " + version);
            return version;
        }

        /// <summary>
        /// Shows the input dialog on the UI thread through Dispatcher.Invoke, which blocks this
        /// thread until the delegate returns, and copies the dialog's target value into the
        /// captured local from the result callback. The value stays empty if the user cancels, if
        /// the result has no target parameter, if no WPF Application exists, or if the callback has
        /// not run by the time Invoke returns.
        /// </summary>
        private string RequestFirmwareVersion()
        {
            var firmwareVersion = string.Empty;

            Application.Current?.Dispatcher.Invoke(() =>
                                                   {
                                                       windowService.ShowDialog("UserInputDataDialogViewModel",
                                                        new DialogParameters
                                                         {
                                                             {"NavParams.Message", "Please insert initial firmware version."},
                                                             {"NavParams.Size", SizeToContent.WidthAndHeight},
                                                             {"NavParams.Title", "Firmware"},
                                                             {"NavParam.Default", "2.2.2"}
                                                         },
                                                        result =>
                                                        {
                                                            // Both OK and Yes count as acceptance; any other
                                                            // result leaves the version unchanged.
                                                            if (result.Result == ButtonResult.OK ||
                                                                result.Result == ButtonResult.Yes)
                                                            {
                                                                if (result.Parameters.ContainsKey("NavParams.Target"))
                                                                {
                                                                    firmwareVersion =
                                                                        result.Parameters.GetValue<string>("NavParams.Target");
                                                                }
                                                            }
                                                        });
                                                   });

            return firmwareVersion;
        }

        #endregion
    }
}
