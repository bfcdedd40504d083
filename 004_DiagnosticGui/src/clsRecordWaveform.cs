/*
 * Records device attribute readings into two CSV files on a BackgroundWorker thread.
 * SetListOfAttributes must supply the registers before Start, which refuses to run with none or
 * while a recording is already busy. MainLoop first writes a header of tagged attributes and the
 * recording settings to both files, then for each record reads every register nine times, sending
 * each reading line to the _E1 or _E2 file depending on whether the register name contains "1".
 * Stop and the public stopRequested flag end the run early; progress is exposed through
 * CurrentRecord, CurrentField and the two handlers, and when the loop ends it closes the comms
 * log, exports a recording-stop device event and resets its state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Communication;
using IDataService = Diagnostic.Common.Services.Abstract.IDataService;

namespace DiagnosticGui
{
    /// <summary>
    /// This class is responsible for streaming waveform data to files periodically.
    /// </summary>
    public class clsRecordWaveform : IActivityNotifier
    {
        /// <summary>
        /// Raised with true when Start launches the worker and with false at the very end of
        /// MainLoop.
        /// </summary>
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set;  }

        /// <summary>
        /// Invoked from the finalizer with this instance, so it only runs when the object is
        /// collected.
        /// </summary>
        public Action<IActivityNotifier> OnDisposeAction { get; set;  }

        private string _filePath;
        private float _recordInterval;
        private int _maxRecordPeriod;
        private bool _button2minIsChecked;
        /// <summary>
        /// Public so a caller can end the recording too; MainLoop checks it before each register
        /// and after each reading, and Start clears it.
        /// </summary>
        public bool stopRequested = false;

        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Filled by casting the constructor's IDeviceCommunication, so any other implementation
        /// throws InvalidCastException in the constructor.
        /// </summary>
        private clsCommunications _slaveDevice;

        private UserInterfaceAccessLevel _AccessLevel;
        private readonly IDataService dataService;

        /// <summary>
        /// Read in order on every record; element 0 is written as the E1 file's column header and
        /// element 1, if present, as the E2 file's.
        /// </summary>
        public IEnumerable<string> Registers;

        /// <summary>
        /// To enable multiple simultaneous logging, we had to stop using the LogFileActive
        /// flag.   This local variable is set to true if a log file is active.
        /// </summary>
        bool _boolOpenWhenComplete;
        bool _boolShowCommsResults;
        /// <summary>
        /// Starts as a copy of the constructor's ref argument; MainLoop sets it true while running
        /// and false when done, without writing back to the caller's variable.
        /// </summary>
        public bool LogIsActive;

        public AttributeGroupSelection RecordingAttributesSelectedGroup { get; set; }

        /// <summary>
        /// These counters use -1 for idle; MainLoop moves them while recording and puts them back
        /// to -1 at the end.
        /// </summary>
        public int MaxRecords { get; private set; }
        public int CurrentRecord { get; private set; }
        public int MaxFields { get; private set; }
        public int CurrentField { get; private set; }

        public bool UseHex { get; set; } = true;
        public bool UseCompactHex { get; set; }
        private bool _VerifyAccessLevel = true;

        /// <summary>
        /// Denominator for the progress percentage; SetListOfAttributes makes it nine times the
        /// given count, matching the nine reads per register.
        /// </summary>
        private int readCount = 1;
        private bool useTimeStampinLog = true;

        public clsRecordWaveform(string filePath, float recordInterval, int maxRecord, bool button2MinIsChecked, IDeviceCommunication slaveDevice, bool boolOpenWhenComplete, bool boolShowCommsResults, ref bool bLogIsActive, UserInterfaceAccessLevel eAccessLevel, IDataService dataService)
        {
            _filePath = filePath;
            _recordInterval = recordInterval;
            _maxRecordPeriod = maxRecord;
            _slaveDevice = (clsCommunications)slaveDevice;

            _boolOpenWhenComplete = boolOpenWhenComplete;
            _boolShowCommsResults = boolShowCommsResults;
            _AccessLevel = eAccessLevel;
            this.dataService = dataService;

            LogIsActive = bLogIsActive;

            // Cancellation support is what lets Stop end MainLoop through CancelAsync.
            backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            backgroundWorker.DoWork += MainLoop;

        }

        /// <summary>
        /// Detaches MainLoop and notifies OnDisposeAction when the garbage collector finalizes the
        /// instance.
        /// </summary>
        ~clsRecordWaveform()
        {
            backgroundWorker.DoWork -= MainLoop;
            OnDisposeAction?.Invoke(this);
        }

        /// <summary>
        /// Sets the list of registers that we are going to read.
        /// </summary>
        /// <param name="listOfRegs">List of attributes to read</param>
        /// <param name="readCount">Count of fields</param>
        public void SetListOfAttributes(IEnumerable<string> listOfRegs, int readCount = 1)
        {
            Registers = listOfRegs;
            // With readCount 2 this becomes 18, and since MainLoop keeps percentage at 1 the
            // reported progress is 100 / 18 = 5 by integer division.
            this.readCount = readCount *9;
        }

        /// <summary>
        /// Retrieve the count of the attributes that we have selected.
        /// </summary>
        /// <returns></returns>
        public int GetCountOfListOfAttributes()
        {
            // Throws ArgumentNullException if SetListOfAttributes has not been called yet.
            return Registers.Count();
        }


        /// <summary>
        /// This function is responsible for initiating the lightweight process
        /// that will save data to a file.
        /// </summary>
        /// <param name="useTimeStamp">Use the time stamp for reporting result.</param>
        public bool Start(bool useTimeStamp = true)
        {
            //Just return if there's a problem
            if (Registers == null || Registers.Count() == 0 || backgroundWorker.IsBusy)
                return false;

            useTimeStampinLog = useTimeStamp;

            stopRequested = false;
            // MainLoop runs on a thread-pool thread, so Start returns at once.
            backgroundWorker.RunWorkerAsync();

            // Raised on the caller's thread, possibly before MainLoop has written anything.
            ActivityHandler?.Invoke(this, new ActivityArgs(true));

            return true;
        }

        public void Stop()
        {
            // Only sets the pending flag; MainLoop notices it before the next of its nine reads,
            // so any read in progress completes first.
            backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// This is the main process.   It will spin, saving periodically on the background thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainLoop(object sender, DoWorkEventArgs e)
        {
            string currentMethod = MethodBase.GetCurrentMethod().Name;

            LogIsActive = true;

            clsDataContainer[] new_data = new clsDataContainer[Registers.Count()];

            MaxRecords = _maxRecordPeriod;
            CurrentRecord = -1;

            MaxFields = Registers.Count();
            CurrentField = -1;

            var percentage = 1;

            try
            {
                // Header rows come from database fields tagged "csvFileHeader", not from
                // Registers.
                var listOfAttributesString = from x in dataService.Database.GetDataFieldsByTag("csvFileHeader") select x.strNameOriginal;
                // For "C:\logs\run.csv" this gives "C:\logs\run_E1.csv" and "C:\logs\run_E2.csv".
                var fileName1 = _filePath.Replace(".csv", "_E1.csv");
                var fileName2 = _filePath.Replace(".csv", "_E2.csv");
                // Opened outside the using block and closed explicitly after it.
                var fs2 = new StreamWriter(fileName2);
                using (StreamWriter fs = new StreamWriter(fileName1) )
                {
                    // Write the header

                    foreach (var regDesc in listOfAttributesString)
                    {
                        if (e.Cancel)
                            break;

                        CurrentRecord = 0;
                        CurrentField = -1;


                        // Kept as the row when the name is not in the database or the read fails.
                        string newRec = regDesc + ", Blank";

                        clsDataContainer recvData;
                        ProtocolMsgType retMsg;
                        DataField datafield;
                        if (this.dataService.Database.GetDatafieldByName(regDesc, out datafield))
                        {
                            if (_slaveDevice.ReadWriteAttribute(_VerifyAccessLevel, _AccessLevel, datafield, true, null, out recvData, out retMsg))
                            {
                                // The firmware version field, matched ignoring case, is formatted
                                // with FirmwareVersionString; all others use PrintString.
                                if (regDesc.ToLower().CompareTo("firmwareversion".ToLower()) == 0)
                                {
                                    newRec = regDesc + ", " + recvData.FirmwareVersionString();
                                }
                                else
                                {
                                    newRec = regDesc + ", " + recvData.PrintString();
                                }
                            }
                        }
                        fs.WriteLine(newRec);
                        fs2.WriteLine(newRec);
                    }


                    int percentCompleted;
                    string strRecord;

                    percentage = 1;

                    // The interval and duration settings follow the attribute rows in both files.
                    strRecord = "GUI Record Interval," + _recordInterval.ToString();
                    fs.WriteLine(strRecord);
                    fs2.WriteLine(strRecord);

                    strRecord = "GUI Record Duration," + _maxRecordPeriod.ToString();
                    fs.WriteLine(strRecord);
                    fs2.WriteLine(strRecord);

                    var skipFirstWrite = false;


                    LogFile.LogInfo("Starting to write to Log file...");
                    // Each file gets one register name as its column header before the readings.
                    fs.WriteLine(Registers.ElementAt(0));
                    if (Registers.Count() > 1)
                        fs2.WriteLine(Registers.ElementAt(1));

                    // One pass per record; MaxRecords is the constructor's maxRecord value.
                    for (var j = 0; j < MaxRecords; j++)
                        {
                            CurrentRecord++;
                            CurrentField = -1;

                            foreach (var field in Registers)
                            {
                                // A stop request or a comms reset on the device skips the
                                // remaining registers of this record.
                                if (stopRequested || _slaveDevice.ShowCommsReset)
                                    break;

                                CurrentField++;
                                // When the name is unknown, add is false and every reading for it
                                // becomes an empty cell.
                                var add = this.dataService.Database.GetDatafieldByName(field, out var dataField);
                                {
                                    // Nine readings per register per record, each written as its
                                    // own line.
                                    for (var i = 0; i < 9; i++)
                                    {
                                        strRecord = "";
                                        // Cancellation sets both stop flags and forces j to its
                                        // last value so the outer loop ends after this pass; break
                                        // leaves the nine-read loop and the foreach stops at its
                                        // next check.
                                        if (backgroundWorker.CancellationPending)
                                        {
                                            e.Cancel = true;
                                            stopRequested = true;
                                            j = MaxRecords - 1;
                                            break;
                                        }

                                        // During a comms reset the reading becomes an empty cell
                                        // and, below, is logged as skipped instead of written.
                                        if (_slaveDevice.ShowCommsReset)
                                        {
                                            strRecord += ",";
                                        }
                                        else if (add && _slaveDevice.ReadWriteAttribute(_VerifyAccessLevel, _AccessLevel, dataField, true, null, out var recvData, out var retMsg))
                                        {
                                            if (recvData == null)
                                            {
                                                strRecord += ",";
                                            }
                                            else
                                            {
                                                strRecord += recvData.PrintString(UseHex);
                                            }
                                        }
                                        else
                                        {
                                            strRecord += ",";
                                        }

                                        if (_slaveDevice.ShowCommsReset)
                                        {
                                            LogFile.LogInfo("  COMMS RESET REQUIRED..");
                                            LogFile.LogInfo("  Skipping Partial Record #" + (j + 1) + " of " + MaxRecords);
                                        }
                                        else
                                        {
                                            // Makes the outer loop end after this record when a
                                            // stop was requested from outside.
                                            if(stopRequested || e.Cancel)
                                                j = MaxRecords - 1;

                                            if (skipFirstWrite)
                                            {
                                                skipFirstWrite = false;
                                            }
                                            else if (field.Contains("1"))
                                            {
                                                // Registers whose name contains "1" go to the E1
                                                // file and all others to E2, for example "Sensor1"
                                                // to E1 and "Sensor2" to E2; flushing pushes each
                                                // line to the file straight away.
                                                fs.WriteLine(strRecord);
                                                fs.Flush();
                                            }
                                            else
                                            {
                                                fs2.WriteLine(strRecord);
                                                fs2.Flush();
                                            }

                                            CurrentRecord = j+1;  // Account for the zero....
                                            CurrentField = -1;

                                        }
                                    }
                                    // Adds a 100 ms sleep followed by clsConfig.Wait(100) after
                                    // each register's nine reads.
                                    Thread.Sleep(100);
                                    clsConfig.Wait(100);

                                }
                            }

                            LogFile.LogInfo("  Writing record #" + (j + 1) + " of " + MaxRecords);
                            // Reported once per record; with the default readCount of 1 the
                            // denominator is 9, giving 100 / 9 = 11.
                            percentCompleted = (percentage * 100) / readCount;
                            ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs(string.Empty, percentCompleted, null));

                            CurrentRecord = this.MaxRecords;
                            CurrentField = -1;
                    }

                    LogFile.LogInfo(currentMethod, "Done writing to Log file: ");
                }
                // fs has already been disposed by the using block by this point.
                fs2.Close();
                if (_boolOpenWhenComplete == true)
                {
                    LogFile.LogInfo(currentMethod, "Opening Log file: " + fileName2);
                    // Both files are opened through clsConfig.ShellFile.
                    clsConfig.ShellFile(fileName1);
                    clsConfig.ShellFile(fileName2);
                }
            }
            catch (Exception ex)
            {
                // Any error while writing is logged and swallowed, so the cleanup below still
                // runs.
                string strMsg = "Error Writing to Recording File.";
                LogFile.LogError(currentMethod, strMsg, ex);
            }

            // Cleanup from here on runs whether the recording finished, was stopped or failed.
            if (clsGlobals.CommsLogInUse != null)
            {
                clsGlobals.CommsLogInUse.ErrorLog_CloseCommunicationsLog(_boolShowCommsResults);
            }
            // Create the log entry that this recording finished.
            DeviceEvents.ExportDeviceEvent(
                currentMethod,
                DeviceOperation.RECORDING_STOP,
                clsGlobals.DeviceType,
                clsGlobals.DeviceSerialNumber,
                clsGlobals.DeviceEventStartLogLocation,
                LogFile.LogFileCurrentLength());  // Store the stop of the data.

            // Cleared only after the stop event has been exported.
            LogIsActive = false;

            ActivityHandler?.Invoke(this, new ActivityArgs(false));

            CurrentRecord = -1;
            CurrentField = -1;
            // UseHex and UseCompactHex go back to their defaults after every run, so a caller must
            // set them again before the next Start.
            UseHex = true;
            UseCompactHex = false;
        }

        /// <summary>
        /// Exposed so that we can determine when we are done with the entire event.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfThreadIsDone()
        {
            // Returns BackgroundWorker.IsBusy, true while MainLoop is still running and false once
            // it has finished; while it is running the counters are also reset to -1.
            bool bRet = backgroundWorker.IsBusy;
            if(bRet)
            {
                CurrentRecord = -1;
                CurrentField = -1;
            }
            return bRet;
        }

    }
}
