/*
 * Drives live raw polling without a thread of its own: all work happens in handlers for the
 * applicationService OnUpdate event. On each event it either finishes a requested stop or, when
 * polling is active and its next poll time has passed, runs a poll. Begin and Cancel only set
 * flags. The stop path clears the active flag, runs one final poll, closes the dialog, exports the
 * polling device event and publishes the connection state. A poll reads a device-type-specific
 * list of attributes into the LiveRawDetails text fields and can also reload the calibration
 * interpolation table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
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
using Prism.Events;

namespace DiagnosticGui.Controller
{
    public class LiveRawController : ITransferController<LiveRawViewModel>, IActivityNotifier, IStateToggle<bool>, INotified<ApplicationStates>, IInitializeController
    {
        private readonly IApplicationService applicationService;
        private readonly IDataService dataService;
        private readonly ICommunicationService communicationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;

        /// <summary>
        /// Earliest time the next poll may start. OnUpdate sets it 100 ms after a poll returns.
        /// </summary>
        private DateTime m_dtNextNewPoll;

        /// <summary>
        /// Stop request set by Cancel and consumed by OnUpdate. PollAttributes_V2 also checks it so
        /// it can abandon a poll in progress.
        /// </summary>
        private bool m_bPollingDoStop;
        /// <summary>
        /// Any poll that finishes or is cut short sets this flag, and only the stop path clears it.
        /// After the first poll, the table is therefore reloaded only by the final poll of a stop.
        /// </summary>
        private bool m_bPollingTableUpdated;
        public LiveRawController(IApplicationService applicationService, IDataService dataService, ICommunicationService communicationService, IEventAggregator eventAggregator, IObserverNotifier<ApplicationStates> applicationNotifier)
        {
            this.applicationService = applicationService;
            this.dataService = dataService;
            this.communicationService = communicationService;
            this.eventAggregator = eventAggregator;
            this.applicationNotifier = applicationNotifier;

            this.applicationNotifier.Subscribe(this);

            // Polling runs inside this handler, on whatever thread raises the event. Begin starts
            // no task.
            this.applicationService.OnUpdate += OnUpdate;
        }
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public Task Begin()
        {   
            DeviceEvents.UpdateLogStartLocation(MethodBase.GetCurrentMethod().Name, DeviceOperation.POLLING_END);

            this.applicationService.LiveRawDetails.PollingActive = true;

            // Setting the next poll time to now lets the next OnUpdate poll at once.
            m_dtNextNewPoll = DateTime.Now;

            ActivityHandler?.Invoke(this, new ActivityArgs(true)
                {
                    IsIndeterminate = true
                }
            );

            return Task.CompletedTask;
        }
        
        public Task Pause()
        {
            // Raw polling has no paused state; Cancel is the only way to halt it.
            throw new NotSupportedException();
        }

        public Task Cancel()
        {
            DeviceEvents.UpdateLogStartLocation(MethodBase.GetCurrentMethod().Name, DeviceOperation.POLLING_END);

            // This only requests the stop. PollingActive stays true until OnUpdate handles the
            // request.
            if(applicationService.LiveRawDetails.PollingActive)
            {
                m_bPollingDoStop = true;

                ActivityHandler?.Invoke(this, new ActivityArgs(false));
            }

            return Task.CompletedTask;
        }

        public async Task Toggle(bool value)
        {   
            var functionName = MethodBase.GetCurrentMethod().Name;

            // Starts only when raw polling is not already running.
            if (value && !applicationService.LiveRawDetails.PollingActive)
            {
                await this.Begin();
            }
            else if(applicationService.LiveRawDetails.PollingActive)
            {
                await this.Cancel();
            }

            // Sends the current connection state on every toggle. If disconnected, this reaches
            // Update, which cancels only when no stop is requested yet.
            this.applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
        }

        public Task Reset()
        {            
            string msg = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Reset only clears the active flag. It does not run the final poll, close the
                // dialog or export the event, as the stop path in OnUpdate does.
                this.applicationService.LiveRawDetails.PollingActive = false;
            } 
            catch(Exception ex) 
            {
                string exmsg = "Clearing Live Labels";
                LogFile.LogError(msg, exmsg, ex, true, false, false);
            }

            return Task.CompletedTask;
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            // A stop request takes priority over the poll timer, so a requested stop completes on
            // the very next event.
            if ( m_bPollingDoStop ) 
            {
                DeviceEvents.UpdateLogStartLocation(functionName, DeviceOperation.POLLING_END);

                // Both flags are cleared before the final poll. That poll is not cut short by its
                // own stop check, and with the table flag clear it reloads the interpolation table
                // unless the connection drops.
                applicationService.LiveRawDetails.PollingActive = false;

                m_bPollingDoStop = false;
                m_bPollingTableUpdated = false;
                
                this.PollAttributes_V2(functionName);

                // Asks DialogEvent subscribers to close the dialog after the final values are
                // read.
                eventAggregator.GetEvent<DialogEvent>().Publish(new DialogEventArgs(WindowAction.Close));
                
                // The exported event spans the log from the recorded start location to the log's
                // current length.
                DeviceEvents.ExportDeviceEvent(functionName, DeviceOperation.POLLING_END, clsGlobals.DeviceType, 
                                                clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                // This also reaches this controller's Update. PollingActive is already false, so a
                // DISCONNECTED here does not toggle again.
                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            else 
            {   
                if( applicationService.LiveRawDetails.PollingActive )
                {   
                    // The next time is set after the poll returns, so the 100 ms gap runs from the
                    // end of one poll to the start of the next.
                    if( DateTime.Now > m_dtNextNewPoll )
                    {
                        this.PollAttributes_V2(functionName);
                        
                        applicationService.LiveRawDetails.PollingActive = true;

                        m_dtNextNewPoll = DateTime.Now.AddMilliseconds(100);
                    }
                }
            }
        }

        private void PollAttributes_V2(string source)
        {
            var functionName = MethodBase.GetCurrentMethod().Name;

            try
            {   
                DeviceEvents.UpdateLogStartLocation(functionName, DeviceOperation.POLLING_END);
                
                clsConfig.OutputFunction($"{functionName} {DateTime.Now}");
                
                string[] nextVar_FS;

                // These attributes are read for every device type, and the switch below appends
                // type-specific names.
                List<string> attributeList = new List<string>()
                {
                    "fmFlowGpm",
                    "fmFlowVelFps",
                    "fmFilteredFlowVElec1",
                    "AnalogOutmA1",
                    "AnalogOutV1",
                    "AUXOutValue1",
                    "AUXOutValue2",
                    "AUXOutValue3",
                    "fmCurOutputFreqHz"
                };

                // For the two ASYMMETRIX types, fmFlowGpm, fmFlowVelFps and fmFilteredFlowVElec1
                // repeat base entries, so those attributes are read and shown twice per poll.
                switch(clsGlobals.DeviceType)
                {
                    case DeviceType.ASYMMETRIX21:
                    case DeviceType.ASYMMETRIX11:
                    {
                        attributeList.Add("fmFlowGpm");
                        attributeList.Add("fmFlowVelFps");
                        attributeList.Add("fmZeroAdjFlowV");
                        attributeList.Add("fmFilteredFlowVElec0");
                        attributeList.Add("fmFilteredFlowVElec1");
                        attributeList.Add("fmemptypipevms");
                    }
                        break;
                    default:
                    {    
                        attributeList.Add( "fmabpos1" );
                        attributeList.Add( "fmabneg1" );
                        attributeList.Add( "undflowrategps" );
                        attributeList.Add( "undvelocityfps" );
                        attributeList.Add( "fmadjustedvoltage" );
                        attributeList.Add( "fmabsignedelect1" );
                        attributeList.Add( "fmemptypipe" );
                    }
                    break;
                }
                nextVar_FS = attributeList.ToArray();
  
                for (int nxtInx = 0; nxtInx < nextVar_FS.Length; nxtInx++)
                {
                    // additional time delay for cycle
                    clsConfig.Wait(1);

                    // This is checked before each read, so a disconnect, a closed port or a stop
                    // request abandons the rest of the list. Marking the table as updated then
                    // skips the table read for this poll.
                    if ( ( !communicationService.Communication.IsConnected || m_bPollingDoStop || !communicationService.Communication.SerialPort.IsOpen) ) 
                    {
                        LogFile.LogWarning(functionName, "Cancelling Poll Update in Progress.");

                        m_bPollingTableUpdated = true;

                        break;
                    }

                    // The name actually read comes from the firmware version and database, while
                    // the switch below still matches on the list's own name.
                    var attributeToRead = clsConfig.GetAttributeNameBasedOnVersion(nextVar_FS[nxtInx], applicationService.DeviceDetails.FirmwareVersion, dataService.Database, out string message);
                    
                    if ( dataService.ReadAttribute(attributeToRead, out clsDataContainer data, out ProtocolMsgType protocolMsgType) )
                    {
                        // fmZeroAdjFlowV, fmabpos1, fmabneg1, undflowrategps, undvelocityfps and
                        // fmadjustedvoltage have no case here, so their reads only log an
                        // unhandled warning.
                        switch(nextVar_FS[nxtInx])
                        {
                            case "fmFlowGpm":
                            {
                                // The #,#.0000 format shows no digit before the decimal point for
                                // values below 1, so 0.5 shows as .5000 and 1234.5 as 1,234.5000.
                                applicationService.LiveRawDetails.Flowrate = String.Format("{0:#,#.0000}", data.F32type);
                            }
                            break;
                            case "fmFilteredFlowVElec0":
                            {
                                applicationService.LiveRawDetails.FlowE0 = String.Format("{0:#,#.0000}", data.F32type);
                            }
                            break;
                            case "fmFilteredFlowVElec1":
                            case "fmabsignedelect1":
                            {
                                // This format keeps a leading zero, so 0.5 shows as 0.5000.
                                applicationService.LiveRawDetails.FlowE1 = data.F32type.ToString("#,0.0000");
                            }
                            break;
                            case "fmemptypipe":
                            case "fmemptypipevms":
                            {
                                applicationService.LiveRawDetails.EmptyPipe = String.Format("{0:#,#.0000}", data.F32type);
                                
                                // Values above 0.8 get a marker; for example, 0.95 shows as .9500
                                // EMPTY !.
                                if(data.F32type > 0.8)
                                {   
                                    applicationService.LiveRawDetails.EmptyPipe += " EMPTY !";
                                }
                            }
                                
                            break;
                            case "fmFlowVelFps":
                            {
                                applicationService.LiveRawDetails.BaseVelocity = String.Format("{0:#,0.000000}", data.F32type);
                            }
                            break;
                            case "fmCurOutputFreqHz":
                            {
                                applicationService.LiveRawDetails.FREQO = String.Format("{0:#,0.000000}", data.F32type);
                            }
                            break;
                            case "AnalogOutmA1":
                            {
                                applicationService.LiveRawDetails.AOUT1mA = String.Format("{0:#,0.00}", data.F32type);
                            }
                            break;
                            case "AnalogOutV1":
                            {
                                applicationService.LiveRawDetails.AOUT1V = String.Format("{0:#,0.00}", data.F32type);
                            }
                            break;
                            case "AUXOutValue1":
                            {
                                // Digital output states are shown as the raw unsigned integer.
                                applicationService.LiveRawDetails.DO1status = data.Uint32type.ToString();
                            }
                            break;
                            case "AUXOutValue2":
                            {
                                applicationService.LiveRawDetails.DO2status = data.Uint32type.ToString();
                            }
                            break;
                            case "AUXOutValue3":
                            {
                                applicationService.LiveRawDetails.DO3status = data.Uint32type.ToString();
                            }
                            break;
                            default:
                            {
                                LogFile.LogWarning(functionName, "UNHANDLED ATTRIBUTE: " + nextVar_FS[nxtInx]);
                            }
                            break;
                        }
                    }
                    else
                    {
                        // A failed read leaves that field's previous text in place.
                        LogFile.LogWarning(functionName, "Error reading " + nextVar_FS[nxtInx]);
                    }
                }

                // Only a poll that ran through the whole list reaches this point with the flag
                // still clear.
                if( !m_bPollingTableUpdated )
                {   
                    m_bPollingTableUpdated = true;

                    this.PollingTableUpdate();
                }
            }
            catch (Exception ex) 
            {
                string exmsg = ("Error Polling Attributes");
                LogFile.LogError(functionName, exmsg, ex, true, false, false);
            }

            // This sits outside the try, so it runs after both success and failure.
            UiServices.ClearBusyState();
        }
        
        private void PollingTableUpdate()
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            try 
            {
                // tableitems gives the row count. Nothing changes if that read fails or the data
                // service does not implement ICSVAttributeProvider.
                if( dataService.ReadAttribute("tableitems", out clsDataContainer data, out ProtocolMsgType protocolMsgType) )
                {   
                    if (dataService is ICSVAttributeProvider customDataService)
                    {   
                        // The old rows are cleared first, so an exception partway leaves only the
                        // rows added so far.
                        customDataService.InterpolationValues.Clear();

                        int itemCount = data.Uint16type;

                        // At most 20 rows are read; a count of 25 gives rows 0 to 19.
                        if (itemCount > 20) 
                        {
                            itemCount = 20;
                        }

                        for (int i = 0; i < itemCount; i++)
                        {
                            CalibrationInterpolatedItem calibrationItem = new CalibrationInterpolatedItem();
                            
                            var attribute = "tablevolt" + i;
                            
                            calibrationItem.Index = i;

                            // A failed read leaves Voltage unset, but the row is still added.
                            if (dataService.ReadAttribute(attribute, out clsDataContainer dataVoltage, out protocolMsgType))
                            {
                                // For example, tablevolt3 maps to the six-decimal format.
                                calibrationItem.Voltage = dataVoltage.F64type.ToString(GetNumericFormatForAttribute(attribute));
                            }

                            attribute = "tablevel" + i;

                            if (dataService.ReadAttribute(attribute, out clsDataContainer dataVelocity, out protocolMsgType))
                            {
                                calibrationItem.Velocity = dataVelocity.F64type.ToString(GetNumericFormatForAttribute(attribute));
                            }

                            customDataService.InterpolationValues.Add(calibrationItem);
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                string exmsg = ("Updating Polling Table Values");
                LogFile.LogError(functionName, exmsg, ex, true, false, false);
            }
        }
        
        private string GetNumericFormatForAttribute(string stringAttribute)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            string functionReturnValue = "";

            try
            {
                // Removes every digit and hyphen and lower-cases the rest, so tablevolt12 becomes
                // tablevolt and calGain-1 becomes calgain.
                string srtAttributeCleaned = System.Text.RegularExpressions.Regex.Replace(stringAttribute, "[\\d-]", string.Empty).ToLower();
            
                switch(srtAttributeCleaned)
                {
                    case "calelbowcorrection":
                    case "calvolt":
                    case "caloffset":
                    case "calgain":
                    case "tablevolt":
                    case "tablevel":
                    case "calflow":
                    {
                        functionReturnValue = "0.000000";
                    }
                    break;
                    
                    case "calelbowslope":
                    {
                        functionReturnValue = "0.00000";
                    }
                    break;
                    
                    case "calfieldcharactx":
                    case "calfieldcharact":
                    case "calppgfactor":
                    {
                        functionReturnValue = "0.000";
                    }
                    break;
                    
                    case "calactualflowgpm":
                    {
                        functionReturnValue = "0.00";
                    }
                    break;
                    
                    case "calmeasuredtimesec":
                    case "caltemp":
                    {
                        functionReturnValue = "0.0";
                    }
                    break;
                    
                    case "calmeasuredpulses":
                    {
                        functionReturnValue = "0";
                    }   
                    break;
                    
                    // Unlisted names fall back to whole numbers and log a warning.
                    default:
                    {   
                        functionReturnValue = "0";
        
                        LogFile.LogWarning( functionName, "Unknown attribute: " + stringAttribute );
                    }
                    break;
                }
            }             
            catch (Exception ex)
            {   
                string exmsg = ("Determining Field '" + stringAttribute + "' Format");
                // On an exception, the message is logged and the initial return value is used.
                LogFile.LogError(functionName, exmsg, ex, true, false, false);
            }
            
            return functionReturnValue;
        }

        /// <summary>
        /// A disconnect while polling toggles off, which requests the stop; the DISCONNECTED that
        /// Toggle sends back finds it requested. The stop itself completes on the next OnUpdate tick.
        /// </summary>
        public void Update(ApplicationStates state)
        {   
            if(state == ApplicationStates.DISCONNECTED)
            {
                if(applicationService.LiveRawDetails.PollingActive && !m_bPollingDoStop)
                {
                    Toggle(false);
                }
            }
        }

        public Task Initialize(params object[] parameters)
        {   
            return Task.CompletedTask;
        }
    }
}
