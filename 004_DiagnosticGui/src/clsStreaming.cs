/*
 * Records a timed data stream from a meter into a CSV file on a background thread. The constructor
 * stores the frequency, duration, attribute list and output path and creates the thread.
 * StartStreaming launches MainStreamingLoop, which writes a device header, configures streaming
 * through attribute writes, sends the start command and arms a one-shot timer. Each timer tick
 * appends serial bytes to Buffer (LookForBytes), walks it with a per-message state machine
 * (ProcessBuffer, ProcessBufferByte) and turns completed payloads into rows (ProcessPayload).
 * After the computed expiry or a stop, the loop writes every collected row, logs statistics and
 * raises IsActiveHandler with false; the thread and the timer callbacks share Buffer, the parse
 * index, _DoStop and the counters as plain fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Diagnostic.Common;
using Diagnostic.Common.States;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

using clsDataContainer = Diagnostic.Common.Data.clsDataContainer;
using Diagnostic.Common.Util;


namespace DiagnosticGui
{
    /// <summary>
    /// One instance covers one streaming session, because it owns a single Thread object that .NET
    /// allows to be started only once.
    /// </summary>
    public class clsStreaming : IDisposable
    {
        /// <summary>
        /// Used for every attribute read and write and for direct serial port reads.
        /// </summary>
        private readonly ICommunicationService communicationService;
        /// <summary>
        /// Supplies the attribute database that maps names to DataField definitions.
        /// </summary>
        private readonly IDataService dataService;

        /// <summary>
        /// Raised with true in StartStreaming, with false in StopStreaming when a stop command is
        /// sent, and again with false in FinalizeAllThreadData, so a listener can receive false
        /// twice in one session.
        /// </summary>
        public EventHandler<bool> IsActiveHandler { get; set; }
        private bool _disposed = false;
        /// <summary>
        /// Finalizer path: Dispose(false) skips the thread and timer references but still releases
        /// the arrays and buffers.
        /// </summary>
        ~clsStreaming()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes every call after the first a no-op. Only references are cleared
        /// here; nothing is stopped or joined.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                tmrStreamingLoop = null;
                _Thread = null;
            }

            // The counters, rows and received bytes are released in both the explicit and the
            // finalizer path.
            ParsedAttributesValid = null;
            ParsedAttributesError = null;
            _AttributeValues = null;
            Buffer = null;
            _disposed = true;
        }

        /// <summary>
        /// Writes a banner, the session timestamps, the byte and message totals, and one line per
        /// attribute for its valid and error parse counts. ReceivedBytes is Buffer.Length, because
        /// Buffer only ever grows during a session. Timestamps that were never set print as
        /// DateTime.MinValue.
        /// </summary>
        private void OutputStatistics()
        {
            LogFile.LogInfo(new string('*', 80));
            LogFile.LogInfo("");
            LogFile.LogInfo("     S T R E A M I N G   S U M M A R Y");
            LogFile.LogInfo("");
            LogFile.LogInfo(new string('-', 80));
            LogFile.LogInfo("");
            LogFile.LogInfo($"{clsConfig.PadLead("ThreadCreatedAt", 30)}{_ThreadCreatedAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_ThreadStartCommandAt", 30)}{_ThreadStartCommandAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_StreamStartCommandSentAt", 30)}{_StreamStartCommandSentAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_LastDataResponseAt", 30)}{_LastDataResponseAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_StreamingDurationExpiresAt", 30)}{_StreamingDurationExpiresAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_StoppedAt", 30)}{_StoppedAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("_FinishedAt", 30)}{_FinishedAt}");
            LogFile.LogInfo($"{clsConfig.PadLead("ReceivedBytes", 30)}{Buffer.Length}");
            LogFile.LogInfo($"{clsConfig.PadLead("IgnoredBytes", 30)}{IgnoredBytes}");
            LogFile.LogInfo($"{clsConfig.PadLead("CompletedMessages", 30)}{CompletedMessages}");

            int validCounter = 0;
            // The counter is 1-based for display, and ElementAt(counter - 1) maps it back to the
            // attribute name. This relies on the arrays having been sized to _Attributes.Count()
            // in the constructor.
            foreach (int validCount in ParsedAttributesValid)
            {
                validCounter++;
                LogFile.LogInfo($"{clsConfig.PadLead($"ParsedAttributesValid[{validCounter}]:{_Attributes.ElementAt(validCounter - 1)}", 30)}{validCount}");
            }
            int errorCounter = 0;
            foreach (int errorCount in ParsedAttributesError)
            {
                errorCounter++;
                LogFile.LogInfo($"{clsConfig.PadLead($"ParsedAttributesError[{errorCounter}]:{_Attributes.ElementAt(errorCounter - 1)}", 30)}{errorCount}");
            }

            LogFile.LogInfo("");
            LogFile.LogInfo(new string('-', 80));
            LogFile.LogInfo("");
            LogFile.LogInfo("     S T R E A M I N G   C O M P L E T E ");
            LogFile.LogInfo("");
            LogFile.LogInfo(new string('*', 80));
            LogFile.LogInfo("");
        }

        /// <summary>
        /// Set when the instance is constructed, not when the thread actually runs.
        /// </summary>
        private DateTime _ThreadCreatedAt = DateTime.Now;
        private int[] ParsedAttributesValid = new int[0]; // of _Attributes in order 
        private int[] ParsedAttributesError = new int[0]; // counter of 0=> _Attribute; 1=> _Attribute2, etc.

        /// <summary>
        /// Sampling frequency, sent to the meter as a 16-bit value during setup.
        /// </summary>
        public int _FrequencyCycles { get; private set; } = -1;
        /// <summary>
        /// Requested duration in seconds; it is both sent to the meter and used to compute the
        /// local expiry time.
        /// </summary>
        public int _DurationSeconds { get; private set; } = -1;
        public IEnumerable<string> _Attributes { get; private set; } = new List<string>();
        /// <summary>
        /// One row per decoded message: a timestamp followed by one printed value per attribute, in
        /// attribute order.
        /// </summary>
        public List<List<string>> _AttributeValues { get; private set; } = new List<List<string>>();

        /// <summary>
        /// Filled by MainStreamingLoop in attribute order, so index i here, in _AttributeDataFields
        /// and in _Attributes all refer to the same attribute. ProcessPayload uses this shared
        /// order to slice payloads.
        /// </summary>
        public List<int> _AttributeLengths { get; private set; } = new List<int>();
        public List<Diagnostic.Common.Data.DataField> _AttributeDataFields { get; private set; } = new List<Diagnostic.Common.Data.DataField>();
        /// <summary>
        /// Sum of the attribute lengths, and therefore the exact data size every payload must have.
        /// </summary>
        public int _AttributeTotalDataLengths { get; private set; } = 0;
        public string _OutputFile { get; private set; } = "";
        public bool _OpenWhenComplete { get; private set; } = false;
        /// <summary>
        /// Progress bound: -1 before the thread runs, then the duration, then the rounded seconds
        /// between the start command and the expiry.
        /// </summary>
        public int _MaxRecords { get; private set; } = -1;
        /// <summary>
        /// Progress position, derived from the remaining time in the main loop; -1 means no session
        /// is running.
        /// </summary>
        public int _CurrentRecord { get; private set; } = -1;
        public bool _IsActive { get; private set; } = false;
        /// <summary>
        /// Every byte read from the serial port during the session. It is never trimmed, so parse
        /// positions into it stay valid.
        /// </summary>
        private byte[] Buffer = new byte[0];
        /// <summary>
        /// Stores the settings and creates the thread without starting it. _IsActive is true from
        /// this point, even before StartStreaming runs.
        /// </summary>
        public clsStreaming(int FrequencyCycles, int DurationSeconds, IEnumerable<string> AttributeList, string OutputFileToCreate, bool OpenWhenComplete, ICommunicationService communicationService, IDataService dataService)
        {
            this.communicationService = communicationService;
            this.dataService= dataService;
            this._FrequencyCycles = FrequencyCycles;
            this._DurationSeconds = DurationSeconds;
            this._Attributes = AttributeList;
            this._OutputFile = OutputFileToCreate;
            this._OpenWhenComplete = OpenWhenComplete;
            // Per-attribute counters sized to the attribute list, so they can be indexed in the
            // same order as _Attributes.
            this.ParsedAttributesValid = new int[this._Attributes.Count()];
            this.ParsedAttributesError = new int[this._Attributes.Count()];
            foreach (int i in this.ParsedAttributesValid)
                this.ParsedAttributesValid[i] = 0;
            foreach (int i in this.ParsedAttributesError)
                this.ParsedAttributesError[i] = 0;
            // The thread is created once here. Calling StartStreaming again after it has finished
            // makes Start throw; that exception is caught and the call returns false.
            this._Thread = new Thread(MainStreamingLoop);
            this._IsActive = true;
        }
        /// <summary>
        /// Bytes in each message beyond the attribute data; this value is added into
        /// BytesPerSingleMessage.
        /// </summary>
        private int MessageFramingLength = 7;

        /// <summary>
        /// Set by StopStreaming. It ends the main wait loop and makes LookForBytes and
        /// ProcessBuffer return early.
        /// </summary>
        public bool _DoStop { get; private set; } = false;
        /// <summary>
        /// Decides, in the tick handler's finally block, whether the one-shot timer is re-armed.
        /// </summary>
        public bool _RestartTimer { get; private set; } = false;
        /// <summary>
        /// True while the stop command is being written; MainStreamingLoop waits on it before
        /// writing rows to the file.
        /// </summary>
        public bool _SendingStopIgnoreBytes { get; private set; } = false;

        /// <summary>
        /// Public startstreaming used to kickoff the streaming thread
        /// </summary>
        public bool StartStreaming()
        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                
                // Starts only when the attribute list is non-empty and the thread is not already
                // running. The UI is notified before the thread starts.
                if (this._Attributes != null && this._Attributes.Count() != 0 && !this._Thread.IsAlive)
                {
                    // Let the UI know that the device is DataStreaming
                    IsActiveHandler?.Invoke(this, true);

                    // Log that the thread has been Started
                    _ThreadStartCommandAt = DateTime.Now;
                    this._Thread.Start();
                    return true;
                }
            }
            catch (Exception ex)
            {
                String ErrorMessage = "Error Starting Stream Thread to Create Streaming File: '" + this._OutputFile;
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
            // Reached when the start conditions were not met or when Start threw.
            return false;
        }

        /// <summary>
        /// Public stopstreaming: Used based on Conditions if the Stop needs to be asynchronous or synchronous
        /// </summary>
        public void StopStreaming()
        {
            // Called from the UI or from MainStreamingLoop at expiry. It always sets _DoStop, but
            // sends the stop command only when more than the threshold remains. For example, with
            // expiry at 10:00:30 and a stop at 10:00:20, 10 s remain; the command is sent if the
            // threshold is under 10.
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                // Stop gathering data
                this._DoStop = true;
                // Stop the clock
                this._StoppedAt = DateTime.Now;

                // If the streaming will complete before StreamingStopCommandTotalSecondsRemainingThreshold, then Meter will stop on its own
                if (this._StreamingDurationExpiresAt.Subtract(_StoppedAt).TotalSeconds > Diagnostic.Common.Constants.Constant.StreamingStopCommandTotalSecondsRemainingThreshold)
                {
                    LogFile.LogInfo(MethodName, $"Streaming Duration Remaining {this._StreamingDurationExpiresAt.Subtract(_StoppedAt).TotalSeconds} > Streaming Stop Threshold: {Diagnostic.Common.Constants.Constant.StreamingStopCommandTotalSecondsRemainingThreshold}; Sending STOP STREAMING Command");
                    SendStopCommand();
                    // Let the UI know that the device has stopped DataStreaming
                    IsActiveHandler?.Invoke(this, false);
                }
                // Otherwise: the meter finishes on its own, wait until it is complete
                else
                {
                    LogFile.LogWarning(MethodName, $"Streaming Duration Remaining {this._StreamingDurationExpiresAt.Subtract(_StoppedAt).TotalSeconds} < Streaming Stop Threshold: {Diagnostic.Common.Constants.Constant.StreamingStopCommandTotalSecondsRemainingThreshold}; Please wait momentarily..");
                }

            }
            catch (Exception ex)
            {
                String ErrorMessage = "Setting flag to tell Streaming Thread to Stop Streaming and Determining if StartStreaming:0 needs to be sent";
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
        }

        /// <summary>
        /// Private SendStopCommand
        /// </summary>
        private void SendStopCommand()
        {
            // Writes 0 to the startstreaming attribute. The flag is raised for the duration of the
            // write so MainStreamingLoop does not write the file while the stop is in flight.
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                this._SendingStopIgnoreBytes = true;
                Diagnostic.Common.Data.DataField datafield;
                // If the lookup fails, the && short-circuits, so nothing is written and no error
                // is logged.
                bool found = this.dataService.Database.GetDatafieldByName("startstreaming".ToLower(), out datafield);
                int valueWrite = 0;
                clsDataContainer lsbaStartStopValue;
                Diagnostic.Common.Constants.ProtocolMsgType protocolMsgType;
                if (found && !this.communicationService.Communication.ReadWriteAttribute(false, Diagnostic.Common.Constants.UserInterfaceAccessLevel.USER, datafield, false, valueWrite.IntToSingleByte_ByteArray().ToList(), out lsbaStartStopValue, out protocolMsgType))
                {
                    LogFile.LogErrorNoException(MethodName, $"Error Stopping Stream: Writing {"startstreaming"}:{valueWrite}");
                }

                this._SendingStopIgnoreBytes = false;
            }
            catch (Exception ex)
            {
                String ErrorMessage = "Setting flag to tell Streaming Thread to Stop Streaming";
                LogFile.LogError(MethodName, ErrorMessage, ex);
                // Cleared on the exception path as well, otherwise the main loop's wait on this
                // flag would never end.
                this._SendingStopIgnoreBytes = false;
            }
        }


        /// <summary>
        /// Join with TimeSpan.Zero returns at once: true if the thread has terminated, false if it
        /// is still running. Join on a thread that was never started throws ThreadStateException,
        /// which is caught here and gives false.
        /// </summary>
        public bool IsThreadComplete()
        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this._Thread == null)
                    return true;
                else
                    return this._Thread.Join(TimeSpan.Zero);

            }
            catch (Exception ex)
            {
                String ErrorMessage = "Determining if Thread() is Complete";
                LogFile.LogError(MethodName, ErrorMessage, ex);
                return false;
            }
        }
        /// <summary>
        /// Runs once at the end of MainStreamingLoop, whether the session succeeded or threw. It
        /// clears the progress fields and the re-arm flag, stamps the finish time, notifies the UI
        /// and writes the statistics.
        /// </summary>
        private void FinalizeAllThreadData()
        {
            // Completely shut off everything
            _IsActive = false;
            _CurrentRecord = -1;
            _RestartTimer = false;
            _FinishedAt = DateTime.Now;
            // Let the UI know that the device has stopped DataStreaming
            IsActiveHandler?.Invoke(this, false);

            OutputStatistics();
        }

        /// <summary>
        /// Thread Encapsulated to Write to disk and request data from the meter
        /// </summary>
        private void MainStreamingLoop()
        {
            // Location is updated at each stage so a caught exception can report where the loop
            // was.
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string Location = "A";
            this._IsActive = true;

            double diTotalDurationSeconds = this._DurationSeconds;
            int iTotalDurationSeconds = (int)diTotalDurationSeconds;

            // Provisional bound; it is replaced by the rounded expected duration once the start
            // command succeeds.
            this._MaxRecords = iTotalDurationSeconds;
           
            this._CurrentRecord = -1;
            try
            {
                Location = "B";
                // Device information written as the first lines of the file, each as "name,
                // value", or "name, Blank" when the lookup or read fails.
                string[] LogAttributes =
                {
                        "serialnumber"
                    , "modelnumber"
                    , "firmwareversion"
                    , "fmprocessmode"
                    , "sensortype"
                    , "metertype"
                    , "pipestdmaterial"
                    , "Pipestdnominalsize"
                    , "fmoffset"                 //  Origin offset, no comma
                };

                // Paired by index with LogAttributeValues, so the order of the two arrays must
                // match. For example, 50 Hz, 30 s and 3 attributes are written as a u16 50, a u16
                // 30 and a single byte 3.
                string[] StreamingSetupAttributes =
                {
                    "streamingfrequency"
                    , "streamingduration"
                    , "streamingvariablecount"
                };
                List<byte>[] LogAttributeValues =
                {
                        ((ushort)this._FrequencyCycles).UShortToByteArrayForSAME70().ToList()              // u16. Sampling Frequency in Hertz.
                    , ((ushort)this._DurationSeconds).UShortToByteArrayForSAME70().ToList()                // u16. Duration in seconds.
                    , this._Attributes.Count().IntToSingleByte_ByteArray().ToList()                        // u8. Streaming Variables Count.
                };

                // The output file is created or overwritten before any setup traffic, so the
                // header always comes before the data rows.
                using (StreamWriter fs = new StreamWriter(this._OutputFile))
                {
                    this._CurrentRecord = 0;
                    /// Write the log header to the file..
                    clsDataContainer DataContainer;
                    Diagnostic.Common.Constants.ProtocolMsgType protocolMsgType;
                    string stringWrite;
                    bool firstAttribute;
                    int attributeTicker;
                    string printValue;
                    Diagnostic.Common.Data.DataField datafield;
                    foreach (string attribute in LogAttributes)
                    {
                        printValue = attribute + ", Blank";
                        Location = $"B,{printValue}";
                        // A read call: the read flag is true and no data is supplied.
                        if (this.dataService.Database.GetDatafieldByName(attribute, out datafield) && this.communicationService.Communication.ReadWriteAttribute(false, Diagnostic.Common.Constants.UserInterfaceAccessLevel.USER, datafield, true, null, out DataContainer, out protocolMsgType))
                        {
                            // The firmware version has its own formatter; the name comparison is
                            // case-insensitive because both sides are lowered.
                            if (attribute.ToLower().CompareTo("firmwareversion".ToLower()) == 0)
                                printValue = attribute + ", " + DataContainer.FirmwareVersionString();
                            else
                                printValue = attribute + ", " + DataContainer.PrintString(true);
                        }
                        fs.WriteLine($"{printValue}");
                    }

                    // Main CSV Header
                    stringWrite = "Time,";
                    firstAttribute = true;

                    LogFile.LogInfo("Starting to write to Stream file...");
                    Location = "D";
                    foreach (string attribute in this._Attributes)
                    {
                        if (!firstAttribute)
                            stringWrite += ",";

                        firstAttribute = false;
                        stringWrite += attribute;
                    }
                    clsConfig.Wait(100);
                    Location = "E";
                    fs.WriteLine(stringWrite);

                    // Initialize Streaming Attribute Setup
                    var SoftwareErrorOccurred = false;
                    attributeTicker = -1;
                    foreach (string s in StreamingSetupAttributes)
                    {
                        attributeTicker++;
                        Location = $"B,";
                        // A failed write stops setup. A setup attribute missing from the database
                        // is skipped silently, because the && short-circuits before the write.
                        if(this.dataService.Database.GetDatafieldByName(s.ToLower(), out datafield) && !this.communicationService.Communication.ReadWriteAttribute(false, Diagnostic.Common.Constants.UserInterfaceAccessLevel.USER, datafield, false, LogAttributeValues[attributeTicker], out DataContainer, out protocolMsgType))
                        {
                            LogFile.LogErrorNoException(MethodName, $"Error writing {s}");
                            SoftwareErrorOccurred = true;
                            break;
                        }
                    }

                    if (SoftwareErrorOccurred)
                    {
                        LogFile.LogErrorNoException(MethodName, "Unable to Initialize Streaming, cannot continue..");
                    }
                    else
                    {
                        // Initialize Streaming 
                        attributeTicker = -1;
                        // Each requested attribute is assigned to slot StreamingVariableN, with N
                        // starting at 1. Its class, instance and attribute ID bytes are written
                        // into that slot.
                        foreach (string attributetostream in this._Attributes)
                        {
                            Location = $"C,";
                            attributeTicker++;
                            string streamingvariablex = $"StreamingVariable{attributeTicker + 1}";
                            List<byte> lsbaClassIdToStream = new List<byte>();
                            Diagnostic.Common.Data.DataField datafieldAttributeToStream;
                            Diagnostic.Common.Data.DataField datafieldAttributeXToStream;
                            if (!this.dataService.Database.GetDatafieldByName(attributetostream.ToLower(), out datafieldAttributeToStream))
                            {
                                LogFile.LogWarning(MethodName, $"{attributetostream} Not Found in Attribute Database");
                                SoftwareErrorOccurred = true;
                                break;
                            }
                            if (!this.dataService.Database.GetDatafieldByName(streamingvariablex.ToLower(), out datafieldAttributeXToStream))
                            {
                                LogFile.LogWarning(MethodName, $"{streamingvariablex} Not Found in Attribute Database");
                                SoftwareErrorOccurred = true;
                                break;
                            }
                            // Add attribute to AttributeDataFields List
                            this._AttributeDataFields.Add(datafieldAttributeToStream);
                            this._AttributeLengths.Add(datafieldAttributeToStream.intDataLength);
                            this._AttributeTotalDataLengths += datafieldAttributeToStream.intDataLength;
                            lsbaClassIdToStream = new List<byte> { datafieldAttributeToStream.cIDList.ClassID, datafieldAttributeToStream.cIDList.InstanceID, datafieldAttributeToStream.cIDList.AttributeID };

                            LogFile.LogInfo(MethodName, "Requesting Streaming for Attribute: '" + attributetostream + "' CIA: " + clsConfig.ByteArrayToHexForDisplay(lsbaClassIdToStream.ToArray()) + ", Streaming as: " + streamingvariablex);
                            if (!this.communicationService.Communication.ReadWriteAttribute(false, Diagnostic.Common.Constants.UserInterfaceAccessLevel.USER, datafieldAttributeXToStream, false, lsbaClassIdToStream, out DataContainer, out protocolMsgType))
                            {
                                LogFile.LogErrorNoException(MethodName, "Error writing " + streamingvariablex);
                                SoftwareErrorOccurred = true;
                                break; // Break if no data is to be logged..
                            }
                        }
                    }

                    // Start Streaming
                    bool StartStreamingIssue = false;
                    if (SoftwareErrorOccurred)
                    {
                        LogFile.LogErrorNoException(MethodName, "Unable to Start Streaming, cannot continue..");
                    }
                    else
                    {

                        string streamingstartstopattributename = "startstreaming";
                        // With a data total of 10, framing of 7 and ExtraBytesPerMessage at 0, one
                        // message is 17 bytes. This is the minimum buffer size before parsing, and
                        // the tick handler's stop test.
                        BytesPerSingleMessage = this._AttributeTotalDataLengths + this.MessageFramingLength + this.ExtraBytesPerMessage * this._Attributes.Count();
                        // Writes the ActiveOnCoreLogging state to start the meter. If the
                        // startstreaming field is missing, the condition is false, so the else
                        // branch starts timing without a write having been made.
                        if (this.dataService.Database.GetDatafieldByName(streamingstartstopattributename, out datafield) && !this.communicationService.Communication.ReadWriteAttribute(false, Diagnostic.Common.Constants.UserInterfaceAccessLevel.USER, datafield, false, ((int)Diagnostic.Common.Constants.StreamingState.ActiveOnCoreLogging).IntToSingleByte_ByteArray().ToList(), out DataContainer, out protocolMsgType))
                        {
                            LogFile.LogErrorNoException(MethodName, "Error writing " + streamingstartstopattributename);
                            StartStreamingIssue = true;
                        }
                        else
                        {
                            // Stop streaming based on a timer +2 seconds, since meter streaming after +0 seconds
                            this._StreamStartCommandSentAt = DateTime.Now;
                            // Expiry is the send time plus 2 s, plus the duration, plus 1 s; a 30
                            // s duration expires 33 s after the send. The expected duration is
                            // then 33 s, and _MaxRecords is 33 after rounding through
                            // ToString("0").
                            this._StreamingDurationExpiresAt = this._StreamStartCommandSentAt.AddSeconds(2).AddSeconds(this._DurationSeconds).AddSeconds(1);
                            this._ActualExpectedStreamingDuration = this._StreamingDurationExpiresAt.Subtract(this._StreamStartCommandSentAt);
                            this._MaxRecords = clsConfig.ReturnValidInt(this._ActualExpectedStreamingDuration.TotalSeconds.ToString("0"));
                            this._CurrentRecord = 0;
                        }
                    }

                    /// Start Reading and Writing to file using a timer (this thread runs no dispatcher, so a
                    /// dispatcher timer would never tick); it does not repeat, the tick restarts it
                    if (!SoftwareErrorOccurred && !StartStreamingIssue)
                    {
                        // With AutoReset false each tick fires once, and the handler re-arms the
                        // timer in its finally block. Since a tick spends over 200 ms waiting,
                        // this prevents ticks from overlapping on the thread pool.
                        tmrStreamingLoop = new System.Timers.Timer { AutoReset = false };
                        tmrStreamingLoop.Elapsed += tmrStreamingLoop_Tick;
                        tmrStreamingLoop.Interval = 10; // Check every 10ms
                        tmrStreamingLoop.Start();
                    }

                    /// Tick over Time now elapsed..
                    while (!this._DoStop)
                    {
                        /// Check if all of the streaming for the data has completed
                        DateTime dtNow = DateTime.Now;
                        if (dtNow >= this._StreamingDurationExpiresAt)
                        {
                            LogFile.LogInfo(MethodName, $"Duration Complete.." + $" {Buffer.Length / 1024} kB received; {MainLoopWaitCounter}, {lookforbytescounter}, {TimerLoopCounter}, {ProcessBufferCounter}, {ProcessBufferWhileCounter}, {processbufferbytecounter}, {processbufferBytewhilecounter}, {processpayloadcounter}");
                            // StopStreaming sets _DoStop, which ends this loop after the current
                            // pass.
                            StopStreaming();
                        }
                        else
                        {
                            TimeSpan tsRemaining = this._StreamingDurationExpiresAt.Subtract(dtNow);
                            // Progress scales the elapsed fraction. For example, 11 s remaining of
                            // 33 with _MaxRecords at 33 gives 33 × (1 − 1/3) = 22.
                            this._CurrentRecord = (int)(this._MaxRecords * (1.0d - (tsRemaining.TotalSeconds / this._ActualExpectedStreamingDuration.TotalSeconds)));
                            // Logs roughly every 5 s: a remaining time of 4.x s truncates to 4,
                            // and 4 + 1 = 5 triggers a log line.
                            if (((int)tsRemaining.TotalSeconds + 1) % 5 == 0)
                            {
                                LogFile.LogInfo(MethodName, tsRemaining.TotalSeconds.ToString("0") + $" seconds remaining, {Buffer.Length / 1024} kB received; {MainLoopWaitCounter}, {lookforbytescounter}, {TimerLoopCounter}, {ProcessBufferCounter}, {ProcessBufferWhileCounter}, {processbufferbytecounter}, {processbufferBytewhilecounter}, {processpayloadcounter}");
                            }
                            clsConfig.Wait(1000);
                        }
                    }

                    // Covers a stop requested from the UI while SendStopCommand is still writing
                    // on another thread.
                    while (this._SendingStopIgnoreBytes)
                    {
                        LogFile.LogInfo(MethodName, $"Waiting for Meter to Finish Processing 'Stop Streaming'..");
                        clsConfig.Wait(1000);
                    }
                    // All rows are kept in memory during the session and only written here, after
                    // streaming has ended. Each row's values are joined with commas.
                    int LastSecondWrite = 0;
                    foreach (List<string> listStringAttributeValue in this._AttributeValues)
                    {

                        string lineToWrite = "";
                        foreach (string stringAttributeValue in listStringAttributeValue)
                        {
                            if (lineToWrite.Length > 0)
                                lineToWrite += ",";
                            lineToWrite += stringAttributeValue;
                        }
                        fs.WriteLine(lineToWrite);
                        // Work around: too much speed in console writing..
                        if (LastSecondWrite++ == 1000)
                        {
                            clsConfig.Wait(1);
                        }
                    }
                }

                // Runs after the using block has closed the writer, so the file is complete when
                // it is opened.
                if (this._OpenWhenComplete)
                    clsConfig.ShellFile(this._OutputFile);
            }
            catch (Exception ex)
            {
                string ErrorMessage = "Error Writing to Streaming File, Location: " + Location + ", File: " + this._OutputFile;
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
            // Reached after both normal completion and a caught exception, so the UI is always
            // told streaming ended.
            FinalizeAllThreadData();
            // Records a STREAMING_STOP device event together with the current log file length.
            Diagnostic.Common.Events.DeviceEvents.ExportDeviceEvent(MethodName, Diagnostic.Common.Constants.DeviceOperation.STREAMING_STOP, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
        }
        private Thread _Thread = null;

        /// <summary>
        /// Created in MainStreamingLoop only when setup and the start command succeed; it stays
        /// null otherwise.
        /// </summary>
        private System.Timers.Timer tmrStreamingLoop = null;

        /// <summary>
        /// The timestamps default to DateTime.MinValue until their stage is reached, and
        /// OutputStatistics prints them as they are.
        /// </summary>
        DateTime _ThreadStartCommandAt = new DateTime();
        DateTime _StreamStartCommandSentAt = new DateTime();
        DateTime _StreamingDurationExpiresAt = new DateTime();
        DateTime _LastDataResponseAt = new DateTime();
        DateTime _StoppedAt = new DateTime();
        DateTime _FinishedAt = new DateTime();
        TimeSpan _ActualExpectedStreamingDuration = new TimeSpan();
        /// <summary>
        /// Bytes skipped by ProcessBufferByte while the state machine is idle, uninitialized or has
        /// received a bad byte.
        /// </summary>
        private int IgnoredBytes = 0;
        private int CompletedMessages = 0;
        int ExtraBytesPerMessage = 0;
        /// <summary>
        /// Computed just before the start command; it stays 0 if setup failed.
        /// </summary>
        int BytesPerSingleMessage = 0;
        /// <summary>
        /// Position in Buffer where the next message parse begins. It is advanced through the ref
        /// parameter of ProcessBufferByte and is never reset, since Buffer is never trimmed.
        /// </summary>
        private int IndexOfLastByteProcessed = 0;
        /// <summary>
        /// Message number used in the per-attribute log lines; it advances only when a payload of
        /// the right length produces a row.
        /// </summary>
        private int MessageCount = 0;
        /// <summary>
        /// Buffer length seen by the previous ProcessBuffer call, used to detect whether new bytes
        /// arrived in between.
        /// </summary>
        int LengthLastCheck = 0;

        /// <summary>
        /// Drains the serial port until BytesToRead reaches 0 or a stop is requested. It stamps
        /// _LastDataResponseAt, which becomes the row timestamp, and clears _NeedMoreData because
        /// new bytes may complete a pending message.
        /// </summary>
        private void LookForBytes()
        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                this.lookforbytescounter++;
                if (this._DoStop)
                    return;

                int lenBytes = this.communicationService.Communication.SerialPort.BytesToRead;
                while (lenBytes > 0)
                {
                    // Update read/flush state
                    this._LastDataResponseAt = DateTime.Now;
                    this._NeedMoreData = 0;

                    // Copy over all bytes discovered on serial port
                    byte[] lbaSerialBytes = new byte[lenBytes];
                    this.communicationService.Communication.SerialPort.Read(lbaSerialBytes, 0, lenBytes);

                    /// Store the existing buffer, recreate the global and combine..
                    byte[] baSerialBytesExports = clsConfig.ByteArrayCopy(this.Buffer);
                    this.Buffer = new byte[baSerialBytesExports.Length + lbaSerialBytes.Length];
                    this.Buffer = clsConfig.ByteArrayConcatenate(baSerialBytesExports, lbaSerialBytes);

                    if (this._DoStop)
                        break;

                    // Look for more bytes..
                    lenBytes = this.communicationService.Communication.SerialPort.BytesToRead;
                }

            }
            catch (Exception ex)
            {
                String ErrorMessage = "Error Occurred Processing Packet, Port: " + this.communicationService.Communication.SerialPort.PortName;
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. It reads bytes, then parses, with a 100 ms wait after each
        /// step. Re-arming is cancelled only when a stop was requested and fewer than one message's
        /// bytes remain unparsed. For example, with 17-byte messages, a 1000-byte buffer and the
        /// index at 990, 10 bytes remain, so the timer is not restarted.
        /// </summary>
        private void tmrStreamingLoop_Tick(object sender, EventArgs e)

        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            this._RestartTimer = true;
            try
            {
                this.TimerLoopCounter++;
                tmrStreamingLoop.Stop();

                if (this._DoStop && Buffer.Length - this.IndexOfLastByteProcessed < this.BytesPerSingleMessage)
                {
                    this._RestartTimer = false;
                }

                LookForBytes();

                clsConfig.Wait(100);

                ProcessBuffer();

                clsConfig.Wait(100);
            }
            catch (Exception ex)
            {
                String ErrorMessage = "Streaming Loop Timer Event Handler";
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
            finally
            {
                // Re-arms even after an exception, so a single bad tick does not end data
                // collection.
                if (this._RestartTimer)
                {
                    tmrStreamingLoop.Start();
                }
            }
        }

        /// <summary>
        /// Parses complete messages from IndexOfLastByteProcessed onward. It returns early on stop,
        /// or when the whole buffer is shorter than one message. The loop stops when a partial
        /// message needs more bytes, or after 100 payloads in a call where new bytes had arrived,
        /// so the next tick can read the port again. The last byte of the buffer is never taken as
        /// a starting position.
        /// </summary>
        private void ProcessBuffer()
        {
            String MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                this.ProcessBufferCounter++;
                bool recentupdate = false;
                if (Buffer.Length != LengthLastCheck)
                {
                    recentupdate = true;
                    LengthLastCheck = Buffer.Length;
                }

                if (this._DoStop)
                    return;

                if (Buffer.Length < BytesPerSingleMessage)
                    return;

                bool FoundProcessingError = false;
                int ProcessedBytes = 0;
                // FoundProcessingError serves only to end this loop; it is set for the 100-payload
                // limit as well as for a data shortage.
                while (!FoundProcessingError && this.IndexOfLastByteProcessed < (this.Buffer.Length - 1))
                {
                    this.ProcessBufferWhileCounter++;
                    bool PayloadReady;
                    byte[] tPayload;
                    ProcessBufferByte(ref this.IndexOfLastByteProcessed, out PayloadReady, out tPayload);

                    if (PayloadReady)
                    {
                        this.CompletedMessages++;
                        ProcessPayload(tPayload);
                        // Counts the payloads handled in this call, for the 100-payload limit.
                        ProcessedBytes++;
                        if (ProcessedBytes >= 100 && recentupdate)
                        {
                            FoundProcessingError = true;
                        }
                    }
                    else if (this._NeedMoreData > 0)
                    {
                        FoundProcessingError = true;
                        continue;
                    }
                }

            }
            catch (Exception ex)
            {
                String ErrorMessage = "Processing Buffer: " + this.Buffer.Length + " bytes";
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
        }

        /// <summary>
        /// Bytes * Each Attribute Buffer
        /// </summary>
        public void ProcessBufferByte(ref int ProcessIndex, out bool ProcessPayload, out byte[] Payload)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProcessPayload = false;
            Payload = new byte[0];
            int ProcessIndexStart = ProcessIndex;
            try
            {
                this.processbufferbytecounter++;
                Diagnostic.Common.States.clsStateMachines.clsStreamingDataStateMachine StreamingStateMachine;
                while (true)
                {
                    // A new machine is created for every message attempt, including after each
                    // skipped byte, so no state carries over between attempts.
                    StreamingStateMachine = new Diagnostic.Common.States.clsStateMachines.clsStreamingDataStateMachine(this.communicationService.Communication.mbDefaultMacID);
                    /// Verify correct index
                    if (ProcessIndex > (Buffer.Length - 1))
                    {
                        LogFile.LogErrorNoException(MethodName, $"ProcessIndex > Buffer.Length-1 ({ProcessIndex} > {Buffer.Length - 1}), Updating! ");
                        ProcessIndex = Buffer.Length - 1;
                        return;
                    }

                    /// Process bytes until we need to go back to the main priority
                    bool MoreBytesRequired = true;
                    while (MoreBytesRequired && ProcessIndex <= (Buffer.Length - 1))
                    {
                        this.processbufferBytewhilecounter++;
                        MoreBytesRequired = StreamingStateMachine.ProcessByteStateMachine_ReturnMoreBytesRequired(Buffer[ProcessIndex]);

                        if (MoreBytesRequired)
                            ProcessIndex++;
                    }
                    // Buffer ended mid-message. On the first and second shortage the index rewinds
                    // to the message start so the whole message is parsed again later. If two
                    // earlier ticks already found the same shortage with no new serial bytes in
                    // between, the third leaves the index at the end, abandoning the partial
                    // message.
                    if (MoreBytesRequired) /// Means we ran out of data..
                    {
                        // When stopped, inactive or past expiry, the index stays at the end, and
                        // the incomplete tail is dropped.
                        if (!this._DoStop && this._IsActive)
                        {
                            if (DateTime.Now >= this._StreamingDurationExpiresAt)
                            {
                                LogFile.LogInfo(MethodName, "Duration Complete, incomplete message will be ignored ..");
                            }
                            else
                            {

                                if (ProcessIndex == Buffer.Length)
                                {
                                    if (this._NeedMoreData < 2)
                                    {
                                        this._NeedMoreData++;
                                        ProcessIndex = ProcessIndexStart;
                                    }
                                    else
                                    {
                                        this._NeedMoreData = 0;
                                    }
                                }
                                else
                                {
                                    ProcessIndex = ProcessIndexStart;
                                }
                            }
                        }

                        return;
                    }
                    else if (StreamingStateMachine.CurrentState == Diagnostic.Common.Constants.StreamingMsgState.IDLE ||
                             StreamingStateMachine.CurrentState == Diagnostic.Common.Constants.StreamingMsgState.UNINITIALIZED ||
                             StreamingStateMachine.CurrentState == Diagnostic.Common.Constants.StreamingMsgState.BAD_BYTE_RECEIVED)
                    {
                        LogFile.LogErrorNoException(MethodName, $"Ignoring Byte Buffer[{ProcessIndex}]: '{Buffer[ProcessIndex]}'=x{clsConfig.ByteToHexForDisplay(Buffer[ProcessIndex])}");
                        ProcessIndex++;
                        this.IgnoredBytes++;
                        continue;
                    }
                    else if (StreamingStateMachine.CurrentState == Diagnostic.Common.Constants.StreamingMsgState.COMPLETE)
                    {
                        LogFile.LogInfo(MethodName, $"Complete Message: {clsConfig.ByteArrayToHexForDisplay(StreamingStateMachine.lsFullResponse.ToArray())}", true);

                        Payload = StreamingStateMachine.lsDataOnly.ToArray();
                        ProcessPayload = true;
                        LogFile.LogWarning(MethodName, $"Finishing Last Byte of Message --COMPLETE--, ProcessIndex: {ProcessIndex}", true);
                        ProcessIndex++;

                        return;
                    }
                    else
                    {
                        // Any other state returns without a payload, leaving the index on the byte
                        // where the machine stopped.
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                string ErrorMessage = $"Processing Buffer({Buffer.Length} bytes) byte #{ProcessIndex}; MessageStart:{ProcessIndexStart}";
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
        }

        /// <summary>
        /// Turns one payload into a row. A payload whose length differs from the attribute total is
        /// logged and dropped, with no row and no counter change. Otherwise it is sliced in
        /// attribute order using the recorded lengths, and each slice is decoded with its field's
        /// data type.
        /// </summary>
        private void ProcessPayload(byte[] Payload)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                this.processpayloadcounter++;
                List<byte> lsbaPayload = new List<byte>();
                lsbaPayload = Payload.ByteArrayToListBytes();
                if (lsbaPayload.Count != this._AttributeTotalDataLengths)
                {
                    LogFile.LogErrorNoException(MethodName, $"Payload Error: Received {lsbaPayload.Count} bytes, Expected Total Data Length of {this._AttributeTotalDataLengths} bytes, cannot continue..");
                }
                else
                {
                    LogFile.LogInfo(MethodName, "Payload: " + clsConfig.ByteArrayToHexForDisplay((byte[])Payload), true);
                    List<string> lsA0Value = new List<string>();
                    int CurrentByte = 0;
                    // The timestamp is the time of the last serial read, so all messages taken
                    // from one read share it. The format is a 12-hour clock with AM/PM.
                    lsA0Value.Add(this._LastDataResponseAt.ToString("MM/dd/yy hh:mm:ss tt"));
                    for (int i = 0; i < this._Attributes.Count(); i++)
                    {
                        // Offsets accumulate the previous attribute's length. For lengths 4, 4 and
                        // 2, the offsets are 0, 4 and 8.
                        if (i > 0)
                            CurrentByte += this._AttributeLengths[i - 1];
                        /// Outer TRY contains DatafieldValue = 
                        try
                        {
                            // Incremented before decoding, so an attribute that fails to decode is
                            // counted as both valid and error.
                            this.ParsedAttributesValid[i]++;
                            clsDataContainer dataContainer = new clsDataContainer(((byte[])Payload).SubArray(CurrentByte, this._AttributeLengths[i]).ToList(), this._AttributeDataFields[i].eDataType);
                            string lsLog = $"Message # {MessageCount}: Attribute {i} of {this._Attributes.Count()}: {this._Attributes.ElementAt(i)} = {dataContainer.PrintString(true)}; Bytes: {clsConfig.ByteArrayToHexForDisplay(((byte[])Payload).SubArray(CurrentByte, this._AttributeLengths[i]))}";
                            lsA0Value.Add(dataContainer.PrintString(true));
                            LogFile.LogInfo(MethodName, lsLog, true);
                        }
                        catch (Exception ex)
                        {
                            // The placeholder keeps the row's column count equal to the header's,
                            // even when decoding fails.
                            lsA0Value.Add("ERROR");
                            this.ParsedAttributesError[i]++;
                            String ErrorMessage = $"Error Parsing Payload: Message # {MessageCount}: Attribute {i} of {this._Attributes.Count()}: {this._Attributes.ElementAt(i)} = StartIndex: {CurrentByte}, Length:{this._AttributeLengths[i]}, DataType:{this._AttributeDataFields[i].eDataType}";
                            LogFile.LogError(MethodName, ErrorMessage, ex);
                        }
                    }
                    this.MessageCount++;
                    this._AttributeValues.Add(lsA0Value);
                    /// End TRY contains DatafieldValue = 
                    LogFile.LogInfo(MethodName, $"Payload processing complete..\n", true);


                }


            }
            catch (Exception ex)
            {
                string ErrorMessage = $"Processing Streaming Data Payload: {Payload.Length} bytes: {clsConfig.ByteArrayToHexForDisplay((byte[])Payload)}";
                LogFile.LogError(MethodName, ErrorMessage, ex);
            }
        }
        /// <summary>
        /// Consecutive data-shortage count for the current message, from 0 to 2. It is raised and
        /// reset by ProcessBufferByte and cleared by LookForBytes whenever new bytes arrive.
        /// </summary>
        private int _NeedMoreData = 0;

        #region For Diag only: Overview Includes how long has loop waited, processed, number of iterationm
        /// <summary>
        /// These counters appear only in the main loop's progress log lines.
        /// </summary>
        long MainLoopWaitCounter = 0;
        long lookforbytescounter = 0;
        long TimerLoopCounter = 0;
        long ProcessBufferCounter = 0;
        long ProcessBufferWhileCounter = 0;
        long processbufferbytecounter = 0;
        long processbufferBytewhilecounter = 0;
        long processpayloadcounter = 0;

        #endregion

    }
}
