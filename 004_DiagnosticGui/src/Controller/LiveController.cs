/*
 * Runs the live zero view. A toggle starts or stops polling of device attributes, and each poll
 * writes formatted readings into the shared live details and plots the adjusted voltage against
 * elapsed seconds. Toggle(true) calls Begin to set up labels and arm polling, opens the plot
 * window and writes "1" to fmZeroStart. Toggle(false) calls Cancel, which only sets a stop flag,
 * and writes "0". The application service's OnUpdate event drives the work: while polling is
 * active it reads the activation attributes and then the zero list, no sooner than 100 ms after
 * the previous pass ended. When the stop flag is seen it runs one short final poll, closes the
 * dialog and exports the POLLING_END event. Private flags shared by Toggle, OnUpdate and
 * PollAttributes_V2 track whether a zero is running and when its last full update has been done.
 */
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DynamicData;
using OxyPlot;
using OxyPlot.Series;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// Implements transfer control, activity notification, a boolean toggle, application-state
    /// observation and initialization for the live view. The constructor subscribes the instance to
    /// both state notices and the update event, so one instance receives both.
    /// </summary>
    public class LiveController : ITransferController<LiveViewModel>, IActivityNotifier, IStateToggle<bool>, INotified<ApplicationStates>, IInitializeController
    {
        private readonly IApplicationService applicationService;
        private readonly IDataService dataService;
        private readonly ICommunicationService communicationService;
        private readonly IWindowService windowService;
        private readonly IEventAggregator eventAggregator;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        private readonly IFactory<PlotModel> plotModelFactory;

        #region Member Variables

        /// <summary>
        /// Earliest time the next poll pass may start. Begin sets it to now so the first due
        /// OnUpdate polls at once, and each pass pushes it 100 ms past the pass's end.
        /// </summary>
        private DateTime m_dtNextNewPoll;
        /// <summary>
        /// Stop request set by Cancel and consumed by the next OnUpdate, which clears it.
        /// PollAttributes_V2 also checks it between attributes to abandon a pass in progress.
        /// </summary>
        private bool m_bPollingDoStop;
        /// <summary>
        /// True only during the final poll made when stopping, which swaps the attribute list for
        /// the three zero-result attributes.
        /// </summary>
        private bool boolZeroCompleteFinalPoll = false;
        /// <summary>
        /// Whether a zero adjustment is running. Toggle sets it to match the value written to
        /// fmZeroStart, and a poll sets it when fmzerostatus reads below 7 and not 1. It is cleared
        /// after the last loop of a zero. While it is set, the flow values stay blank.
        /// </summary>
        private bool m_bZeroOffsetIsActive = false;
        private bool mbShowOutputBytes = false;
        /// <summary>
        /// Makes the interpolation table be read once per polling run. The first pass reads it, and
        /// OnUpdate clears this flag before the stop poll so the table is read again then.
        /// </summary>
        private bool m_bPollingTableUpdated = false;
        /// <summary>
        /// Set when fmzerostatus reads 1 while a zero is active, so the next pass is treated as the
        /// zero's last loop.
        /// </summary>
        private bool boolLiveZeroNeedsToComplete = false;
        /// <summary>
        /// Marks a pass that finishes a zero, or one abandoned midway. At the end of that pass, the
        /// three zero flags are reset.
        /// </summary>
        private bool boolLiveZeroLastLoopStarted = false;
        /// <summary>
        /// Set when Toggle starts polling. It is used in the plot title and as time zero for the
        /// plot's x values.
        /// </summary>
        private DateTime startTime;

        #endregion

        #region Properties

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        #endregion

        #region Constructor

        public LiveController(
            IApplicationService applicationService,
            IDataService dataService,
            ICommunicationService communicationService,
            IContainerProvider containerProvider,
            IWindowService windowService,
            IEventAggregator eventAggregator,
            IObserverNotifier<ApplicationStates> applicationNotifier,
            IFactory<PlotModel> plotModelFactory)
        {
            this.applicationService = applicationService;
            this.dataService = dataService;
            this.communicationService = communicationService;
            this.windowService = windowService;
            this.eventAggregator = eventAggregator;
            this.applicationNotifier = applicationNotifier;
            this.plotModelFactory = plotModelFactory;
            // Registers this instance so Update receives application state changes, including the
            // ones this class sends itself.
            this.applicationNotifier.Subscribe(this);
            // OnUpdate performs all polling work. Without this subscription, Begin would arm
            // polling but nothing would read the device.
            this.applicationService.OnUpdate += OnUpdate;
        }

        #endregion

        #region ITransferController Implementation

        /// <summary>
        /// Arms polling without reading anything. It sets the labels, turns PollingActive on and
        /// sets the next-poll time to now, so the first read happens on the next OnUpdate. The
        /// activity is reported as indeterminate because the run has no known length.
        /// </summary>
        public Task Begin()
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            InitializeLiveValueLabels();
            // The POLLING_END log start location is updated here, in Cancel, on stop and at the
            // start of each poll pass. Later, OnUpdate exports the POLLING_END device event with
            // the current log length.
            DeviceEvents.UpdateLogStartLocation(FUNC_NAME, DeviceOperation.POLLING_END);
            applicationService.LiveDetails.PollingActive = true;
            this.m_dtNextNewPoll = DateTime.Now;
            ActivityHandler?.Invoke(this, new ActivityArgs(true) { IsIndeterminate = true });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pausing live polling is not supported, so callers get a NotSupportedException.
        /// </summary>
        public Task Pause()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only requests a stop. Polling ends on the next OnUpdate, which sees m_bPollingDoStop,
        /// runs the final poll and clears the flag. When polling is not active, only the log start
        /// location changes.
        /// </summary>
        public Task Cancel()
        {
            DeviceEvents.UpdateLogStartLocation(MethodInfo.GetCurrentMethod().Name, DeviceOperation.POLLING_END);
            if (applicationService.LiveDetails.PollingActive)
            {
                this.m_bPollingDoStop = true;
                // The end of the activity is reported now, before the final poll has run.
                ActivityHandler?.Invoke(this, new ActivityArgs(false));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Entry point for the view's switch. For true from idle, polling starts, a plot model
        /// titled with the serial number and start time is shown in the LivePlotViewModel window,
        /// "1" is written to fmZeroStart and the zero is marked active. For false, Cancel runs if
        /// polling is active, and then "0" is written and ZERO_END exported whether or not polling
        /// was running.
        /// </summary>
        public async Task Toggle(bool value)
        {
            string function = MethodInfo.GetCurrentMethod().Name;

            // start polling if not already started
            if (value && !applicationService.LiveDetails.PollingActive)
            {
                // startTime is taken before Begin so the first plotted point is measured from this
                // moment.
                startTime = DateTime.Now;
                await Begin();
            }
            // stop polling if requested
            else if (applicationService.LiveDetails.PollingActive)
            {
                await Cancel();
            }

            // An empty value means nothing is written to fmZeroStart. It stays empty only when
            // value is true but PollingActive reads false after the branch above.
            string bZeroOffset = "";
            bool boolActivate = true;
            if (value)
            {
                if (applicationService.LiveDetails.PollingActive)
                {
                    bZeroOffset = "1";

                    // The plot model is fetched from the factory on each start and stored in live
                    // details, where AddZeroPoint finds it.
                    applicationService.LiveDetails.LiveZeroPlotModel = plotModelFactory.GetInstance();
                    applicationService.LiveDetails.LiveZeroPlotModel.Title = $"Serial Number {clsGlobals.DeviceSerialNumber}   {startTime:HH:mm:ss yyyy/MM/dd}";

                    // The close callback calls Toggle(false), so closing the window stops polling
                    // and writes "0" to fmZeroStart.
                    windowService.Show("LivePlotViewModel", new DialogParameters
                    {
                        { "NavParams.Title", "Diagnostic GUI - Live Zero" },
                        { "NavParams.Size", SizeToContent.Manual },
                        { "NavParam.Param", applicationService.LiveDetails.LiveZeroPlotModel },
                        { "NavParam.VoltageLabel", clsGlobals.GetAdjustedVoltageVariableLabel(applicationService.DeviceDetails.FirmwareVersion, dataService.Database) }
                    }, result =>
                    {
                        // turn Live Zero view off here
                        this.Toggle(false);
                        return;
                    });

                }
            }
            else
            {
                bZeroOffset = "0";
                boolActivate = false;
            }

            // The write needs both a value to send and a live connection. When disconnected,
            // m_bZeroOffsetIsActive is left unchanged and no ZERO_END event is exported.
            if (bZeroOffset.Length > 0 && communicationService.Communication.IsConnected)
            {
                DataField dataField = new DataField("fmZeroStart");
                dataService.WriteAttribute(dataField, bZeroOffset, false, out _);
                // Tracks the value just written: true after "1", false after "0".
                m_bZeroOffsetIsActive = boolActivate;
                if (!boolActivate)
                {
                    DeviceEvents.ExportDeviceEvent(
                        function,
                        DeviceOperation.ZERO_END,
                        clsGlobals.DeviceType,
                        clsGlobals.DeviceSerialNumber,
                        clsGlobals.DeviceEventStartLogLocation,
                        LogFile.LogFileCurrentLength());
                }
            }

            // Notifying the current connection state lets subscribers refresh after the toggle,
            // this class's Update included.
            applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
        }

        /// <summary>
        /// Blanks the label and value strings in live details. All assignments sit in one try, so
        /// an exception stops the remaining ones and is only logged.
        /// </summary>
        public Task Reset()
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            try
            {
                this.applicationService.LiveDetails.LiveLabel1 = string.Empty;
                this.applicationService.LiveDetails.LiveLabel2 = string.Empty;
                this.applicationService.LiveDetails.LiveLabel6 = string.Empty;
                this.applicationService.LiveDetails.LiveValue1 = string.Empty;
                this.applicationService.LiveDetails.LiveValue2 = string.Empty;
                this.applicationService.LiveDetails.LiveValue6 = string.Empty;
                this.applicationService.LiveDetails.Elect1Active = string.Empty;
                this.applicationService.LiveDetails.LiveLabel3 = string.Empty;
                this.applicationService.LiveDetails.LiveLabel4 = string.Empty;
                this.applicationService.LiveDetails.LiveValue3 = string.Empty;
                this.applicationService.LiveDetails.LiveValue4 = string.Empty;
                this.applicationService.LiveDetails.AfterLinear = string.Empty;
                this.applicationService.LiveDetails.LiveLabel5 = string.Empty;
                this.applicationService.LiveDetails.LiveLabel7 = string.Empty;
                this.applicationService.LiveDetails.LiveLabel8 = string.Empty;
                this.applicationService.LiveDetails.LiveValue5 = string.Empty;
                this.applicationService.LiveDetails.LiveValue7 = string.Empty;
                this.applicationService.LiveDetails.LiveValue8 = string.Empty;
                this.applicationService.LiveDetails.TableIndexLabel = string.Empty;
                this.applicationService.LiveDetails.TableIndex = string.Empty;
                this.applicationService.LiveDetails.ZeroStatusLabel = string.Empty;
                this.applicationService.LiveDetails.CyclesToGoLabel = string.Empty;
                this.applicationService.LiveDetails.AveragesLabel = string.Empty;
                this.applicationService.LiveDetails.PreviousStatusLabel = string.Empty;
                this.applicationService.LiveDetails.PreviousOffsetLabel = string.Empty;
                this.applicationService.LiveDetails.RetriesLabel = string.Empty;
                this.applicationService.LiveDetails.ZeroStatus = string.Empty;
                this.applicationService.LiveDetails.CyclesToGo = string.Empty;
                this.applicationService.LiveDetails.Averages = string.Empty;
                this.applicationService.LiveDetails.PreviousOffset = string.Empty;
                this.applicationService.LiveDetails.Offset = string.Empty;
                this.applicationService.LiveDetails.Retries = string.Empty;
                this.applicationService.LiveDetails.OffsetLabel = string.Empty;
                this.applicationService.LiveDetails.Offset = string.Empty;
                this.applicationService.LiveDetails.Zero = string.Empty;
                this.applicationService.LiveDetails.LiveValue9 = string.Empty;
                this.applicationService.LiveDetails.LiveValue10 = string.Empty;
            }
            catch (Exception ex)
            {
                string source = "Clearing Live Labels";
                LogFile.LogError(FUNC_NAME, source, ex);
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// Sets the fixed captions and empties the values before a polling run. The electrode
        /// captions depend on device type, and the two ADMAG types use the filtered-velocity
        /// attribute names that the polls also read for them.
        /// </summary>
        private void InitializeLiveValueLabels()
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            try
            {
                applicationService.LiveDetails.LiveLabel1 = "fmABpos1 (V): ";
                applicationService.LiveDetails.LiveLabel2 = "fmABneg1 (V): ";
                applicationService.LiveDetails.LiveLabel6 = "fmEmptyPipe (V): ";
                applicationService.LiveDetails.LiveValue1 = "";
                applicationService.LiveDetails.LiveValue2 = "";
                applicationService.LiveDetails.LiveValue6 = "";
                applicationService.LiveDetails.Elect1Active = "-- Check Elect1Active --";

                // Same device-type split as in ReadLiveZeroTabActivatedAttributes, so these
                // captions name the attributes whose values fill LiveValue3 and LiveValue4 there.
                switch (clsGlobals.DeviceType)
                {
                    case DeviceType.DD_ADMAG_SCAN:
                    case DeviceType.DD_ADMAG_8CH:
                        applicationService.LiveDetails.LiveLabel3 = "fmFilteredFlowVElec0";
                        applicationService.LiveDetails.LiveLabel4 = "fmFilteredFlowVElec1";
                        break;
                    default:
                        applicationService.LiveDetails.LiveLabel3 = "fmabsignedelect0";
                        applicationService.LiveDetails.LiveLabel4 = "fmabsignedelect1";
                        break;
                }
                applicationService.LiveDetails.LiveValue3 = "";
                applicationService.LiveDetails.LiveValue4 = "";
                applicationService.LiveDetails.AfterLinear = "After Linear Table (Previous Step Clamped 0 - 1.65): ";
                applicationService.LiveDetails.LiveLabel5 = "Undamped Velocity (FPS): ";
                applicationService.LiveDetails.LiveLabel7 = "undFlowRate (GPS): ";
                applicationService.LiveDetails.LiveLabel8 = "FlowRate (GPM): ";
                applicationService.LiveDetails.LiveValue5 = "";
                applicationService.LiveDetails.LiveValue7 = "";
                applicationService.LiveDetails.LiveValue8 = "";
                applicationService.LiveDetails.TableIndexLabel = "Index";
                applicationService.LiveDetails.TableIndex = "";
                applicationService.LiveDetails.ZeroStatusLabel = "Status: ";
                applicationService.LiveDetails.CyclesToGoLabel = "Cycles To Go: ";
                applicationService.LiveDetails.AveragesLabel = "Averages: ";
                applicationService.LiveDetails.PreviousStatusLabel = "";
                applicationService.LiveDetails.PreviousOffsetLabel = "Previous Offset: ";
                applicationService.LiveDetails.RetriesLabel = "Retries: ";
                applicationService.LiveDetails.ZeroStatus = "";
                applicationService.LiveDetails.CyclesToGo = "";
                applicationService.LiveDetails.Averages = "";
                applicationService.LiveDetails.PreviousStatus = "";
                applicationService.LiveDetails.PreviousOffset = "";
                applicationService.LiveDetails.Retries = "";
                applicationService.LiveDetails.OffsetLabel = "After Zero Offset and Gain: ";
                applicationService.LiveDetails.LiveLabel9 = "";
                applicationService.LiveDetails.ZeroLabel = "Zero:";

                applicationService.LiveDetails.LiveValue9 = "";
                applicationService.LiveDetails.LiveValue10 = "";
            }
            catch (Exception ex)
            {
                string source = "Initializing Live Labels";
                LogFile.LogError(FUNC_NAME, source, ex);
            }
        }

        /// <summary>
        /// Handler for the application service's update event and the only place polling actually
        /// runs. A pending stop takes priority over a due poll. A poll runs only when PollingActive
        /// is on and the current time is past m_dtNextNewPoll.
        /// </summary>
        private void OnUpdate(object sender, EventArgs e)
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            if (this.m_bPollingDoStop)
            {
                //************** STOP POLLING ***************

                DeviceEvents.UpdateLogStartLocation(FUNC_NAME, DeviceOperation.POLLING_END);
                // Polling is switched off and the stop flag cleared before the final poll. This
                // way, the between-attribute check in PollAttributes_V2 does not abandon the final
                // poll at its first attribute.
                applicationService.LiveDetails.PollingActive = false;
                this.m_bPollingDoStop = false;
                // Clearing this flag makes the final poll read the interpolation table again after
                // its attribute reads.
                this.m_bPollingTableUpdated = false;

                // Last poll to get final values of liveZero called 
                boolZeroCompleteFinalPoll = true;
                // With the final-poll flag set, PollAttributes_V2 reads only fmzeropreviousstatus,
                // fmoffset and fmoffsetprev, so the view ends showing the zero's result.
                PollAttributes_V2(FUNC_NAME);
                boolZeroCompleteFinalPoll = false;

                // Publishes a Close action on the dialog event so a listening dialog can close
                // once polling has ended.
                eventAggregator.GetEvent<DialogEvent>().Publish(new DialogEventArgs(WindowAction.Close));

                DeviceEvents.ExportDeviceEvent(
                    FUNC_NAME,
                    DeviceOperation.POLLING_END,
                    clsGlobals.DeviceType,
                    clsGlobals.DeviceSerialNumber,
                    clsGlobals.DeviceEventStartLogLocation,
                    LogFile.LogFileCurrentLength());
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                return;
            }

            // The next due time is set after the pass completes, so passes start no sooner than
            // 100 ms after the previous one ended, however long a pass takes.
            if (applicationService.LiveDetails.PollingActive && DateTime.Now > m_dtNextNewPoll)
            {
                // The activation attributes are read on every due pass, not only once, before the
                // zero poll.
                ReadLiveZeroTabActivatedAttributes();
                PollAttributes_V2(FUNC_NAME);

                applicationService.LiveDetails.PollingActive = true;
                m_dtNextNewPoll = DateTime.Now.AddMilliseconds(100);
            }
        }

        /// <summary>
        /// Reads eight attributes shown on the live zero tab, but only when data logging is not
        /// active. Each read waits first via clsConfig.Wait(1.0). The method returns at the first
        /// disconnect found, leaving later values unchanged. Names are mapped to the firmware
        /// version's name for the read, while the switch matches the unmapped name.
        /// </summary>
        private void ReadLiveZeroTabActivatedAttributes()
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            string abSignedelect0 = "";
            string abSignedelect1 = "";

            // Picks the electrode attributes for the device type. Both name pairs appear as cases
            // below, so either set lands in LiveValue3 and LiveValue4.
            switch (clsGlobals.DeviceType)
            {
                case DeviceType.DD_ADMAG_SCAN:
                case DeviceType.DD_ADMAG_8CH:
                    abSignedelect0 = "fmFilteredFlowVElec0";
                    abSignedelect1 = "fmFilteredFlowVElec1";
                    break;
                default:
                    abSignedelect0 = "fmabsignedelect0";
                    abSignedelect1 = "fmabsignedelect1";
                    break;
            }

            try
            {
                // When data logging is active, none of these reads are made and the labels keep
                // their earlier values.
                if (applicationService.DataLoggingDetails.IsActive != true)
                {
                    // The offset and gain labels show "<Unknown>" until their reads succeed, so a
                    // failed read leaves this marker rather than an old value.
                    applicationService.LiveDetails.LiveLabel9 = "<Unknown>";
                    applicationService.LiveDetails.LiveLabel10 = "<Unknown>";

                    string[] rgAttrs =
                    {
                        "fmprocessmode",
                        "fmoffset",
                        "fmgain",
                        "fmzeropreviousstatus",
                        "fmoffsetprev",
                        "tableindex",
                        abSignedelect0,
                        abSignedelect1
                    };

                    foreach (string Attr in rgAttrs)
                    {
                        clsConfig.Wait(1.0);

                        if (!communicationService.Communication.IsConnected)
                        {
                            return;
                        }

                        string attributeNameBasedOnVersion = clsConfig.GetAttributeNameBasedOnVersion(Attr, applicationService.DeviceDetails.FirmwareVersion, dataService.Database, out _);
                        if (dataService.ReadAttribute(attributeNameBasedOnVersion, out var response, out _))
                        {
                            switch (Attr)
                            {
                                // fmprocessmode is read but ignored here; PollAttributes_V2 is
                                // where it sets CalibrationActive.
                                case "fmprocessmode":
                                    break;
                                case "fmoffset":
                                    // The offset uses group separators and six decimals: with a
                                    // comma-grouping culture, 1234.5 becomes "1,234.500000". The
                                    // "0" keeps a leading zero, so 0.25 gives "0.250000".
                                    applicationService.LiveDetails.LiveLabel9 = string.Format("{0:#,0.000000}", response.F32type);
                                    break;
                                case "fmgain":
                                    // The gain is shown with the same pattern but five decimals,
                                    // so 1.2 gives "1.20000".
                                    applicationService.LiveDetails.LiveLabel10 = string.Format("{0:#,0.00000}", response.F32type);
                                    break;
                                case "fmzeropreviousstatus":
                                    string value = response.Uint8type.ToString();
                                    // The raw previous-status value is looked up in the database
                                    // picklist for its description and abbreviation. These are
                                    // then combined in the
                                    // value-colon-abbreviation-minus-description caption format.
                                    clsPickLists.GetDescriptionAbbreviationForPickListAttributeValue(Attr, value, dataService.Database, out string description, out string abbreviation, out _);
                                    applicationService.LiveDetails.PreviousStatusLabel = clsPickLists.GetCaptionBasedOnFormat(Attr, value, description, abbreviation, PickListLabelCaptionFormat.VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION);
                                    break;
                                case "fmoffsetprev":
                                    applicationService.LiveDetails.PreviousOffset = string.Format("{0:#,0.000000}", response.F32type);
                                    break;
                                case "tableindex":
                                    applicationService.LiveDetails.TableIndex = $"{response.Uint32type}";
                                    break;
                                case "fmabsignedelect0":
                                case "fmFilteredFlowVElec0":
                                    applicationService.LiveDetails.LiveValue3 = string.Format("{0:#,0.00000}", response.F32type);
                                    break;
                                case "fmabsignedelect1":
                                case "fmFilteredFlowVElec1":
                                    applicationService.LiveDetails.LiveValue4 = string.Format("{0:#,0.00000}", response.F32type);
                                    break;
                                default:
                                    LogFile.LogWarning(FUNC_NAME, "UNHANDLED ATTRIBUTE: " + Attr);
                                    break;
                            }
                        }
                        else
                        {
                            // A failed read is logged, and the loop moves on to the next
                            // attribute.
                            LogFile.LogWarning(FUNC_NAME, "Error reading " + Attr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string source = "Error Updating Live Zero Tab attributes on Activation";
                LogFile.LogError(FUNC_NAME, source, ex);
            }
        }

        /// <summary>
        /// Performs one poll pass. The list starts with the zero state attributes and the voltage
        /// attribute for the device type. It adds flow and electrode attributes only when no zero
        /// is running, and is replaced by three zero-result attributes for the final poll. The pass
        /// ends by reading the interpolation table if not yet done and by resetting the zero flags
        /// after a zero's last loop. The busy state is cleared even when an exception is logged.
        /// </summary>
        private void PollAttributes_V2(string source)
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            try
            {
                DeviceEvents.UpdateLogStartLocation(FUNC_NAME, DeviceOperation.POLLING_END);
                clsConfig.OutputFunction(FUNC_NAME + " " + DateTime.Now, false);
                string[] getAttributes = Array.Empty<string>();
                string fmZeroAdjFlowV = "";
                List<string> attributesList;

                // Voltage attribute for the plot: the ADMAG types use fmZeroAdjFlowV and others
                // use fmadjustedvoltage. The same switch case plots both.
                switch (clsGlobals.DeviceType)
                {
                    case DeviceType.DD_ADMAG_SCAN:
                    case DeviceType.DD_ADMAG_8CH:
                        fmZeroAdjFlowV = "fmZeroAdjFlowV";
                        break;
                    default:
                        fmZeroAdjFlowV = "fmadjustedvoltage";
                        break;
                }

                attributesList = new List<string>
                {
                    "fmzerostatus",
                    "fmcyclestogo",
                    "fmzeroaverages",
                    "fmzeroretrycount",
                    "fmprocessmode",
                    fmZeroAdjFlowV
                };

                // Keep Fields Blank depending on Zero Offset Mode
                if (!m_bZeroOffsetIsActive)
                {
                    // The two device families name the same readings differently. ADMAG types read
                    // GPM and FPS directly, while others read GPS and FPS plus the AB electrode
                    // values.
                    switch (clsGlobals.DeviceType)
                    {
                        case DeviceType.DD_ADMAG_SCAN:
                        case DeviceType.DD_ADMAG_8CH:
                            attributesList.Add("fmFlowGpm");
                            attributesList.Add("fmFlowVelFps");
                            attributesList.Add("fmZeroAdjFlowV");
                            attributesList.Add("fmFilteredFlowVElec1");
                            attributesList.Add("fmemptypipevms");
                            break;
                        default:
                            attributesList.Add("fmabpos1");
                            attributesList.Add("fmabneg1");
                            attributesList.Add("undflowrategps");
                            attributesList.Add("undvelocityfps");
                            attributesList.Add("fmadjustedvoltage");
                            attributesList.Add("fmabsignedelect1");
                            attributesList.Add("fmemptypipe");
                            break;
                    }
                }
                else
                {
                    // While a zero runs, the flow values are blanked up front and their attributes
                    // are not read, so they stay empty for the whole zero.
                    this.applicationService.LiveDetails.LiveValue5 = string.Empty;
                    this.applicationService.LiveDetails.LiveValue7 = string.Empty;
                    this.applicationService.LiveDetails.LiveValue8 = string.Empty;
                }

                // The final poll overrides both branches above. When a zero is active, the
                // blanking of the flow values has still happened first.
                if (this.boolZeroCompleteFinalPoll)
                {
                    attributesList = new List<string>
                    {
                        "fmzeropreviousstatus",
                        "fmoffset",
                        "fmoffsetprev",
                    };
                }

                getAttributes = attributesList.ToArray();
                mbShowOutputBytes = false;

                // The pass after fmzerostatus reported completion is the zero's last loop. Marking
                // it here makes the end of this pass clear the zero flags.
                if (boolLiveZeroNeedsToComplete)
                {
                    boolLiveZeroLastLoopStarted = true;
                    LogFile.LogWarning(FUNC_NAME, "Zero Process Complete, Updating All Fields....   ");
                }

                foreach (string Attr in getAttributes)
                {
                    clsConfig.Wait(1.0);

                    // A pass is abandoned between attributes on disconnect, a stop request or a
                    // closed serial port. Setting m_bPollingTableUpdated skips the table read.
                    // Setting boolLiveZeroLastLoopStarted makes the end of the pass reset the zero
                    // flags as if a zero had finished.
                    if (!communicationService.Communication.IsConnected
                        || this.m_bPollingDoStop
                        || !communicationService.Communication.SerialPort.IsOpen)
                    {
                        LogFile.LogWarning(FUNC_NAME, "Cancelling Poll Update in Progress.");
                        this.m_bPollingTableUpdated = true;
                        this.boolLiveZeroLastLoopStarted = true;
                        break;
                    }

                    // Uses the same firmware-version mapping as
                    // ReadLiveZeroTabActivatedAttributes, and the switch below still matches the
                    // unmapped name.
                    string attributeNameBasedOnVersion = clsConfig.GetAttributeNameBasedOnVersion(Attr, applicationService.DeviceDetails.FirmwareVersion, dataService.Database, out _);
                    if (dataService.ReadAttribute(attributeNameBasedOnVersion, out var response, out _))
                    {
                        switch (Attr)
                        {
                            case "fmabpos1":
                                // The "#,#.0000" pattern drops a zero integer part: 0.5 shows as
                                // ".5000" and 12.3 as "12.3000".
                                applicationService.LiveDetails.LiveValue1 = string.Format("{0:#,#.0000}", response.F32type);
                                break;
                            case "fmabneg1":
                                applicationService.LiveDetails.LiveValue2 = string.Format("{0:#,#.0000}", response.F32type);
                                break;
                            case "fmabsignedelect1":
                                applicationService.LiveDetails.LiveValue3 = string.Format("{0:#,0.00000}", response.F32type);
                                break;
                            case "fmadjustedvoltage":
                            case "fmZeroAdjFlowV":
                                // x is the seconds since startTime, rounded to three decimals by
                                // formatting and parsing back: 12.34567 s becomes "12.346" and
                                // then 12.346. y is the voltage reading.
                                AddZeroPoint(new DataPoint(double.Parse(DateTime.Now.Subtract(startTime).TotalSeconds.ToString("0.000")), response.F32type));
                                break;
                            case "undvelocityfps":
                            case "fmFlowVelFps":
                                if (!m_bZeroOffsetIsActive)
                                {
                                    // Velocity is taken from the 64-bit value of the response,
                                    // unlike the 32-bit voltages above.
                                    applicationService.LiveDetails.LiveValue5 = string.Format("{0:#,0.00000}", response.F64type);
                                }
                                else
                                {
                                    applicationService.LiveDetails.LiveValue5 = string.Empty;
                                }
                                break;
                            case "fmemptypipe":
                            case "fmemptypipevms":
                                applicationService.LiveDetails.LiveValue6 = string.Format("{0:#,#.0000}", response.F32type);
                                // Readings above 0.8 get " EMPTY !" appended, so 0.95 shows as
                                // ".9500 EMPTY !" and 0.8 itself shows no marker.
                                if (response.F32type > 0.8)
                                {
                                    this.applicationService.LiveDetails.LiveValue6 += " EMPTY !";
                                }

                                break;
                            case "undflowrategps":
                                if (!m_bZeroOffsetIsActive)
                                {
                                    // GPS is shown as read, and GPM is derived as 60 times that
                                    // value: 0.5 GPS shows as ".500000" and "30.00000".
                                    applicationService.LiveDetails.LiveValue7 = string.Format("{0:#,#.000000}", response.F64type);
                                    applicationService.LiveDetails.LiveValue8 = string.Format("{0:#,#.00000}", 60.0 * response.F64type);
                                }
                                else
                                {
                                    applicationService.LiveDetails.LiveValue7 = string.Empty;
                                    applicationService.LiveDetails.LiveValue8 = string.Empty;
                                }
                                break;
                            case "fmFlowGpm":
                                if (!m_bZeroOffsetIsActive)
                                {
                                    // The reverse of the GPS case: 30 GPM shows GPS as 30 / 60 =
                                    // 0.5, formatted ".500000", and GPM as "30.00000".
                                    applicationService.LiveDetails.LiveValue7 = string.Format("{0:#,#.000000}", response.F64type / 60.0);
                                    applicationService.LiveDetails.LiveValue8 = string.Format("{0:#,#.00000}", response.F64type);
                                }
                                else
                                {
                                    applicationService.LiveDetails.LiveValue7 = string.Empty;
                                    applicationService.LiveDetails.LiveValue8 = string.Empty;
                                }
                                break;
                            case "tableindex":
                                applicationService.LiveDetails.TableIndex = $"{response.Uint32type}";
                                break;
                            case "fmzerostatus":
                                // The caption is set through the data service by property name
                                // "ZeroStatus" on live details. The raw response is used only for
                                // the checks below.
                                dataService.SetCaptionForPickListAttribute("fmzerostatus", applicationService.LiveDetails, "ZeroStatus", PickListLabelCaptionFormat.VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION);
                                // Status 1 while a zero is active marks the zero complete, so the
                                // next pass becomes its last loop. Any status below 7 other than
                                // 1, while no zero is tracked, marks one active, even if Toggle
                                // did not set the flag. For example, status 3 sets the flag, while
                                // 7 or above changes nothing.
                                if (response.Uint8type == 1)
                                {
                                    if (m_bZeroOffsetIsActive)
                                    {
                                        boolLiveZeroNeedsToComplete = true;
                                    }
                                }
                                else if (!m_bZeroOffsetIsActive && response.Uint8type < 7)
                                {
                                    m_bZeroOffsetIsActive = true;
                                    applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                                }

                                // The connection state is re-notified after every fmzerostatus
                                // read, whatever the status.
                                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                                break;
                            case "fmcyclestogo":
                                applicationService.LiveDetails.CyclesToGo = $"{response.Uint16type}";
                                break;
                            case "fmzeroaverages":
                                applicationService.LiveDetails.Averages = $"{response.Uint16type}";
                                break;
                            case "fmzeropreviousstatus":
                                // The previous status caption goes to the "PreviousStatus"
                                // property, unlike ReadLiveZeroTabActivatedAttributes, which
                                // writes PreviousStatusLabel.
                                dataService.SetCaptionForPickListAttribute("fmzeropreviousstatus", applicationService.LiveDetails, "PreviousStatus", PickListLabelCaptionFormat.VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION);
                                break;
                            case "fmoffset":
                                // Here the offset fills LiveValue9, while
                                // ReadLiveZeroTabActivatedAttributes puts the same reading in
                                // LiveLabel9.
                                applicationService.LiveDetails.LiveValue9 = string.Format("{0:#,0.000000}", response.F32type);
                                break;
                            case "fmoffsetprev":
                                applicationService.LiveDetails.PreviousOffset = string.Format("{0:#,0.000000}", response.F32type);
                                break;
                            case "fmzeroretrycount":
                                applicationService.LiveDetails.Retries = $"{response.Uint16type}";
                                break;
                            case "fmprocessmode":
                                // Process mode 1 sets CalibrationActive and any other value clears
                                // it. The connection state is then re-notified so subscribers see
                                // the change.
                                if (response.Uint8type == 1)
                                {
                                    this.applicationService.CalibrationActive = true;
                                }
                                else
                                {
                                    this.applicationService.CalibrationActive = false;
                                }

                                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                                break;
                            default:
                                LogFile.LogWarning(FUNC_NAME, "UNHANDLED ATTRIBUTE: " + Attr);
                                break;
                        }
                    }
                    else
                    {
                        LogFile.LogWarning(FUNC_NAME, "Error reading " + Attr);
                    }
                }

                // Reads the table once per run, after the first complete or abandoned pass that
                // left the flag clear.
                if (!m_bPollingTableUpdated)
                {
                    m_bPollingTableUpdated = true;
                    PollingTableUpdate();
                }
                // Ends a zero. After its last loop or an abandoned pass, the completion flags and
                // the active-zero flag are all cleared, so the next pass reads flow values again.
                if (boolLiveZeroLastLoopStarted)
                {
                    LogFile.LogInfo(FUNC_NAME, "Zero Process Final Field Update Complete.");
                    boolLiveZeroNeedsToComplete = false;
                    boolLiveZeroLastLoopStarted = false;
                    m_bZeroOffsetIsActive = false;
                }
                mbShowOutputBytes = true;
            }
            catch (Exception ex)
            {
                string source1 = "Error Polling Attributes";
                LogFile.LogError(FUNC_NAME, source1, ex);
            }

            // Placed outside the try so the busy state is cleared after failed passes too.
            UiServices.ClearBusyState();
        }

        /// <summary>
        /// Rebuilds the interpolation list only when the data service implements
        /// ICSVAttributeProvider and tableitems reads. Otherwise the list is left untouched. The
        /// count is capped at 20: a count of 25 reads indices 0 to 19, and a count of 0 leaves the
        /// list empty.
        /// </summary>
        private void PollingTableUpdate()
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            try
            {
                if (dataService.ReadAttribute("tableitems", out var response, out _))
                {
                    if (dataService is ICSVAttributeProvider csvAttributeProvider)
                    {
                        // Cleared before reading so the list mirrors the current table. If a later
                        // read throws, the list keeps only the items added so far.
                        csvAttributeProvider.InterpolationValues.Clear();

                        int tableItems = response.Uint16type;
                        if (tableItems > 20)
                        {
                            tableItems = 20;
                        }

                        for (int index = 0; index < tableItems; index++)
                        {
                            // An item is added even when its voltage or velocity read fails, with
                            // that field left unset.
                            var item = new CalibrationInterpolatedItem()
                            {
                                Index = index,
                            };

                            // Names are built by suffixing the index, giving tablevolt3 and
                            // tablevel3 for index 3. GetNumericFormatForAttribute strips the
                            // digits and chooses six decimals for both.
                            string attributeTableVolt = "tablevolt" + index;
                            if (dataService.ReadAttribute(attributeTableVolt, out var response2, out _))
                            {
                                item.Voltage = response2.F64type.ToString(GetNumericFormatForAttribute(attributeTableVolt));
                            }

                            string attributeTableVelocity = "tablevel" + index;
                            if (dataService.ReadAttribute(attributeTableVelocity, out var response3, out _))
                            {
                                item.Velocity = response3.F64type.ToString(GetNumericFormatForAttribute(attributeTableVelocity));
                            }

                            csvAttributeProvider.InterpolationValues.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string source = "Updating Polling Table Values";
                LogFile.LogError(FUNC_NAME, source, e);
            }
        }

        /// <summary>
        /// Picks a numeric format string from the attribute's base name. Digits and hyphens are
        /// removed and the rest is lower-cased, so "tablevolt12" becomes "tablevolt" and gives
        /// "0.000000". Unknown names get "0" with a warning. If an exception occurs, the empty
        /// initial value is returned.
        /// </summary>
        private string GetNumericFormatForAttribute(string stringAttribute)
        {
            string FUNC_NAME = MethodInfo.GetCurrentMethod().Name;
            string numericFormat = "";
            try
            {
                string s2 = System.Text.RegularExpressions.Regex.Replace(
                    stringAttribute,
                    "[\\d-]",
                    string.Empty).ToLower();

                switch (s2)
                {
                    case "calelbowcorrection":
                    case "calvolt":
                    case "caloffset":
                    case "calgain":
                    case "tablevolt":
                    case "tablevel":
                    case "calflow":
                        numericFormat = "0.000000";
                        break;
                    case "calelbowslope":
                        numericFormat = "0.00000";
                        break;
                    case "calfieldcharactx":
                    case "calfieldcharact":
                    case "calppgfactor":
                        numericFormat = "0.000";
                        break;
                    case "calactualflowgpm":
                        numericFormat = "0.00";
                        break;
                    case "calmeasuredtimesec":
                    case "caltemp":
                        numericFormat = "0.0";
                        break;
                    case "calmeasuredpulses":
                        numericFormat = "0";
                        break;
                    default:
                        {
                            numericFormat = "0";
                            LogFile.LogWarning(FUNC_NAME, "Unknown attribute: " + stringAttribute);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                string source = "Determining Field '" + stringAttribute + "' Format";
                LogFile.LogError(FUNC_NAME, source, ex);
            }
            return numericFormat;
        }

        #endregion

        #region INotified Implementation

        /// <summary>
        /// A disconnect while polling toggles off, which requests a stop (the DISCONNECTED that
        /// Toggle sends back finds it requested) and sends "0" to fmZeroStart; the write is
        /// skipped in Toggle because the link is no longer connected.
        /// </summary>
        public void Update(ApplicationStates state)
        {
            // Only a DISCONNECTED notice while polling, with no stop pending, has any effect;
            // other states are ignored.
            if (state == ApplicationStates.DISCONNECTED && this.applicationService.LiveDetails.PollingActive && !this.m_bPollingDoStop)
            {
                this.Toggle(false);
            }
        }

        #endregion

        #region IInitializeController Implementation

        /// <summary>
        /// Labels are reset only when polling is idle, so initializing the view during a run keeps
        /// the live values already shown. The parameters are not used.
        /// </summary>
        public Task Initialize(params object[] parameters)
        {
            if (!applicationService.LiveDetails.PollingActive)
            {
                InitializeLiveValueLabels();
            }

            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Appends to the first series of the current live zero plot when that series is a
        /// LineSeries. With no model, the null-conditional makes the count test false, and with no
        /// series the point is dropped. InvalidatePlot(true) redraws with the data updated.
        /// </summary>
        private void AddZeroPoint(DataPoint point)
        {
            if (applicationService.LiveDetails.LiveZeroPlotModel?.Series.Count > 0)
            {
                if ((applicationService.LiveDetails.LiveZeroPlotModel?.Series[0] is LineSeries lineSeries))
                {
                    lineSeries.Points.Add(point);
                    applicationService.LiveDetails.LiveZeroPlotModel?.InvalidatePlot(true);
                }
            }
        }
    }
}
