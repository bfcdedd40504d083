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
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Linq;

namespace DiagnosticGui
{
    /// <summary>
    /// Performs continual periodic reading of Registers from a device and
    /// save the values to a file.
    /// Note: This is a background thread such that GUI can exit cleanly regardless of state of device.
    /// </summary>
    public class clsRecordFile : IActivityNotifier
    {
        // List of registers to be polled periodically from the attached device.
        // Note: Not all attributes verified for use in Watch List, who knows what state device will be in. 

        // Location of where file is to be written
        private string _filePath = "";
        // Period of time between polling chip
        private float _recordInterval;
        // Indication if the 2 min button is selected when recording
        private bool _button2minIsChecked;

        // Length of discovery period in seconds
        private int _maxRecordPeriod;

        public bool stopRequested = false;
        private BackgroundWorker backgroundWorker; //delegate object that will execute the work which gathers numbers

        public bool UseHex { get; set; } = true;

        private clsCommunications _slaveDevice;

        private UserInterfaceAccessLevel _AccessLevel;
        private bool _VerifyAccessLevel = true;

        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }

        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        private readonly IDataService dataService;

        public IEnumerable<string> Registers = null;

        public AttributeGroupSelection RecordingAttributesSelectedGroup { get; set; }

        private bool _boolOpenWhenComplete;
        private bool _boolShowCommsResults;

        #region PROGRESS BAR INFO

        public bool LogIsActive = false;
        public int MaxRecords { get; private set; } = 0;
        public int CurrentRecord { get; private set; } = -1;
        public int MaxFields { get; private set; } = 0;
        public int CurrentField { get; private set; } = -1;

        int readCount = 1;
        #endregion
        /// <summary>
        /// Sets up the recording of the attributes in the Registers list to file.
        /// </summary>
        public clsRecordFile
            (
            string filePath,
            float recordInterval,
            int maxRecord,
            bool button2MinIsChecked,
            IDeviceCommunication slaveDevice,
            bool boolOpenWhenComplete,
            bool boolShowCommsResults,
            ref bool bLogIsActive,
            UserInterfaceAccessLevel eAccessLevel,
            IDataService dataService
            )
        {
            _filePath = filePath;
            _recordInterval = recordInterval;
            _maxRecordPeriod = maxRecord;
            _slaveDevice = (clsCommunications)slaveDevice;
            _button2minIsChecked = button2MinIsChecked;
            _boolOpenWhenComplete = boolOpenWhenComplete;
            _boolShowCommsResults = boolShowCommsResults;

            _AccessLevel = eAccessLevel;
            this.dataService = dataService;

            LogIsActive = bLogIsActive;

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(MainLoop);
        }
        ~clsRecordFile()
        {
            backgroundWorker.DoWork -= new DoWorkEventHandler(MainLoop);
            OnDisposeAction?.Invoke(this);
        }
        #region METHODS TO PROVIDE A LIST OF ATTRIBUTES TO WRITE TO FILE
        public void SetListOfAttributes(IEnumerable<string> listOfRegs, int readCount = 1)
        {
            Registers = listOfRegs;
            this.readCount = readCount;
        }
        public int GetCountOfListOfAttributes()
        {
            return Registers.Count();
        }
        #endregion
        public bool Start()
        {
            if (null == Registers) return false;
            if (Registers.Count() == 0) return false;
            if (backgroundWorker.IsBusy) return false;

            stopRequested = false;
            backgroundWorker.RunWorkerAsync();
            ActivityHandler?.Invoke(this, new ActivityArgs(true));

            return true;
        }
        public void Stop()
        {
            stopRequested = true;
            backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Writes the specified Registers to a file.
        /// </summary>
        private void MainLoop(object sender, DoWorkEventArgs e)
        {
            string strFunctionName = MethodBase.GetCurrentMethod().Name;
            string strLocation = "A";
            LogIsActive = true;

            clsDataContainer[] LogData = new clsDataContainer[Registers.Count()];

            // Number of data rows per file is the duration divided by the interval, truncated
            // toward zero. For example, 600 s at 2.5 s gives 240 rows, and 10 s at 3 s gives 3
            // rows. An interval of zero makes the float division infinite and the int cast
            // undefined, so callers must pass a positive interval.
            int numRecords = (int)(_maxRecordPeriod / _recordInterval);

            MaxRecords = numRecords;
            CurrentRecord = -1;
            MaxFields = Registers.Count();
            CurrentField = -1;

            // Samples that make up one two-minute average, truncated toward zero. For example, 1 s
            // gives 120 and 0.5 s gives 240. An interval above 120 s gives 0, and because count
            // starts at 1 after the first increment, no average row is ever written then.
            int nNumOfSamples2min = (int)(120 / _recordInterval);
            List<float[]> List2minData = new List<float[]>();

            int counter = 0;

            int count = 0;
            try
            {
                // The header attributes are fetched once and reused for every file, so each file
                // repeats the same list of header names, each with a freshly read value.
                var filters = dataService.Database.GetDataFieldsByTag("csvFileHeader").Select(x => x.strNameOriginal);

                // readCount files are written one after another, each with a numeric suffix
                // inserted before ".csv". For example, "log.csv" with readCount 3 produces
                // log1.csv, log2.csv and log3.csv. A path without ".csv" is not changed by
                // Replace, so every pass writes to the same path and replaces the previous file.
                for (int index = 1; index <= readCount; index++)
                {
                    // A one-second pause before each file is opened, including the first.
                    Thread.Sleep(1000);
                    string filePath = _filePath.Replace(".csv", $"{index}.csv");
                    strLocation = "B";
                    int progress = 0;
                    // e.Cancel is only read in this loop and is never set from
                    // CancellationPending, so only stopRequested, which Stop() sets, ends the
                    // record loops early.
                    if (true == stopRequested || true == e.Cancel) break;
                    // Write to new file report by calling the flush and close method.
                    using (StreamWriter outfile = new StreamWriter(@filePath))
                    {
                        clsDataContainer dataContainerValue;
                        ProtocolMsgType eAck;

                        #region WRITE SERIAL NUMBERS AND FIRMWARE VERSION INTO FILE HEADER

                        string stringToWrite = "";

                        foreach (string attribute in filters)
                        {
                            if (true == e.Cancel) break;

                            CurrentRecord = 0;
                            CurrentField = -1;

                            // The header line defaults to "<name>, Blank" and is written even when
                            // the name is not in the database or the device read fails, so every
                            // header attribute always gets a line.
                            stringToWrite = attribute + ", Blank";
                            strLocation = "B," + stringToWrite;
                            // Read attribute from USB Chip(device)
                            if (dataService.Database.GetDatafieldByName(attribute, out DataField attributeToRead) && _slaveDevice.ReadWriteAttribute(_VerifyAccessLevel,
                                _AccessLevel, attributeToRead, true, null,
                                out dataContainerValue, out eAck))
                            {
                                // Firmware version is printed through its own formatter; every
                                // other header value uses PrintString(true).
                                if (attribute.ToLower().CompareTo("firmwareversion".ToLower())
                                    == 0)
                                {
                                    stringToWrite = attribute + ", " + dataContainerValue.FirmwareVersionString();

                                }
                                else
                                {
                                    stringToWrite = attribute + ", " + dataContainerValue.PrintString(true);
                                }
                            }
                            outfile.WriteLine(stringToWrite);
                        }

                        #endregion

                        // Write out the measurement rate at beginning of Log file
                        stringToWrite = "GUI Record Interval," + _recordInterval;
                        outfile.WriteLine(stringToWrite);
                        // Write out the recording duration at beginning of Log file
                        stringToWrite = "GUI Record Duration," + _maxRecordPeriod;
                        outfile.WriteLine(stringToWrite);

                        // The column header is "Time" followed by the register names in
                        // enumeration order. Data rows must use the same order, because values are
                        // appended positionally.
                        string line = "Time,";
                        bool first = true;

                        LogFile.LogInfo("Starting to write to Log file...");

                        strLocation = "D";
                        // Echo header row  to file.
                        foreach (string reg in Registers)
                        {
                            if (false == first)
                                line += ",";
                            first = false;
                            line += reg;
                        }
                        strLocation = "E";
                        outfile.WriteLine(line);

                        // The two-minute mode only collects averages from rows in which every
                        // register was read successfully.
                        if (_button2minIsChecked)
                        //Under this circustance (2 min option selected), string will display both acquisation samples and 2 min samples
                        {
                            for (int i = 0; i < numRecords; i++)
                            {
                                strLocation = "F";
                                // list to store float values read in one sample
                                float[] values = new float[Registers.Count()];
                                // String to record timestamp read in one sample
                                string record = DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt") + ",";
                                first = true;
                                int successFlag = 1;
                                counter = 0;

                                // Break and change for loop to terminate
                                if (true == stopRequested || true == e.Cancel)
                                    i = numRecords - 1;

                                // CurrentRecord is 1-based for the progress display, and -1 means
                                // idle.
                                CurrentRecord = i + 1;
                                MaxRecords = numRecords;
                                CurrentField = -1;

                                foreach (string attributeString in Registers)
                                {
                                    strLocation = "G";
                                    CurrentField++;

                                    //  Wait a little time between reads to device
                                    clsConfig.Wait(1);
                                    // Read attribute from USB Chip(device)
                                    if (dataService.Database.GetDatafieldByName(attributeString, out DataField attributeToRead)
                                        && _slaveDevice.ReadWriteAttribute(_VerifyAccessLevel, _AccessLevel, attributeToRead,
                                        true, null, out dataContainerValue, out eAck))
                                    {
                                        strLocation = "G1a";
                                        if (null == dataContainerValue)
                                        {
                                            strLocation = "G1b";
                                            // if have problem in reading one attribute, set the value for this attribute as 0
                                            values[counter++] = 0f;
                                            strLocation = "G1c";
                                            successFlag = 0;
                                            strLocation = "G1d";
                                            // A failed field adds only a separator, and the next
                                            // successful field adds one more when first is already
                                            // false, so a failure can shift later columns. Rows in
                                            // this mode are written to the file and also added to
                                            // the average list.
                                            record += ",";
                                        }
                                        else
                                        {
                                            strLocation = "G1e";
                                            //store successfully acquired attribute value in list 
                                            values[counter++] = dataContainerValue.GetFloat();

                                            strLocation = "G1f";
                                            if (!first)
                                            {
                                                strLocation = "G1g";
                                                record += ",";
                                            }
                                            strLocation = "G1h";
                                            first = false;

                                            strLocation = "G1i";
                                            if (attributeString.ToLower() == "firmwareversion")
                                            {
                                                strLocation = "G1j";
                                                record += dataContainerValue.FirmwareVersionString();
                                            }
                                            else
                                            {
                                                strLocation = "G1k";
                                                record += dataContainerValue.PrintString(true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Read device failed. Set value to 0 & go to next value.
                                        values[counter++] = 0f;
                                        successFlag = 0;
                                        record += ",";
                                    }
                                }

                                strLocation = "H";
                                outfile.WriteLine(record);
                                // Confirm that this record has been successfully saved to file
                                if (successFlag == 1)
                                {
                                    // Only fully successful rows are added to the average, so
                                    // List2minData can hold fewer than nNumOfSamples2min rows.
                                    List2minData.Add(values);
                                }
                                // if increment of i equals nNumberOfSamples2min, then calculate 2min average, 
                                //store new average in file and clear list
                                count++;
                                // count advances for every sample, not only successful ones, so
                                // each average covers a fixed wall-clock window of
                                // nNumOfSamples2min intervals.
                                if (count == nNumOfSamples2min)
                                {
                                    string record2min = DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt") + ",";
                                    strLocation = "I";
                                    count = 0;

                                    for (int m = 0; m < Registers.Count(); m++)
                                    {
                                        strLocation = "J";
                                        float avgTemp = 0.0f;

                                        for (int n = 0; n < List2minData.Count; n++)
                                        {
                                            avgTemp += List2minData[n][m];
                                        }
                                        strLocation = "K";
                                        // If every row in the window failed, List2minData is empty
                                        // and this is 0/0, which writes NaN for each column. For
                                        // example, two rows with 3 and 5 give an average of 4.
                                        avgTemp /= List2minData.Count;
                                        record2min += avgTemp.ToString();
                                        record2min += ",";
                                    }

                                    strLocation = "L";
                                    // The trailing label marks the average row, which sits after
                                    // the per-register columns and shares the Time column's
                                    // timestamp format.
                                    record2min += "2 min average,";
                                    outfile.WriteLine(record2min);
                                    CurrentRecord = i + 1;
                                    MaxRecords = numRecords;
                                    CurrentField = -1;
                                    strLocation = "M";
                                    LogFile.LogInfo("  Writing 2-minute avg record #" + (i + 1).ToString() + " of " + numRecords.ToString());
                                    strLocation = "N";
                                    outfile.Flush();
                                    // The list is cleared so each average covers only its own
                                    // window.
                                    List2minData.Clear();

                                }
                                // wait for the metter to collect sample
                                Thread.Sleep((int)(_recordInterval * 1000));
                            }
                        }
                        else
                        //Under this circustance (2 min option deselected), string will display only acquisation samples
                        {
                            // do this for the length of the record duration.
                            for (int i = 0; i < numRecords; i++)
                            {
                                strLocation = "O1";
                                // String to record timestamp read in one sample
                                string record = "";
                                first = true;

                                // Break and change for loop to terminate
                                if (true == stopRequested || true == _slaveDevice.ShowCommsReset)
                                    i = numRecords - 1;

                                strLocation = "O2";
                                record = DateTime.Now.ToString("MM/dd/yy hh:mm:ss tt") + ",";

                                CurrentRecord = i + 1;
                                MaxRecords = numRecords;
                                CurrentField = -1;

                                foreach (string attributeString in Registers)
                                {
                                    CurrentField++;

                                    strLocation = "O3, " + attributeString;
                                    // Read attribute from USB Chip(device)
                                    bool attFound = dataService.Database.GetDatafieldByName(attributeString, out DataField attributeToRead);
                                    // While a comms reset is flagged, each field becomes empty and
                                    // the whole record is dropped below, so no device read is
                                    // attempted.
                                    if (true == _slaveDevice.ShowCommsReset)
                                    {
                                        strLocation = strLocation + ",F1";
                                        record = record + ",";
                                    }
                                    else if (attFound && _slaveDevice.ReadWriteAttribute(_VerifyAccessLevel,
                                        _AccessLevel, attributeToRead, true,
                                        null, out dataContainerValue, out eAck))
                                    {
                                        strLocation = strLocation + ",A";
                                        if (false == first)
                                        {
                                            strLocation = strLocation + ",B";
                                            record = record + ",";
                                        }
                                        first = false;

                                        strLocation = strLocation + ",C";
                                        if (attributeString.ToLower() == "firmwareversion")
                                        {
                                            strLocation = strLocation + ",D";
                                            record = record + dataContainerValue.FirmwareVersionString();
                                        }
                                        else if (null == dataContainerValue)
                                        {
                                            strLocation = strLocation + ",D1";
                                            record = record + ",";
                                        }
                                        else
                                        {
                                            strLocation = strLocation + ",E";
                                            // Only this mode honors UseHex; the header and
                                            // two-minute rows always pass true.
                                            record = record + dataContainerValue.PrintString(UseHex);
                                        }
                                    }
                                    else
                                    {
                                        strLocation = strLocation + ",F2";
                                        record = record + ",";
                                    }
                                }

                                strLocation = "O4";
                                // Check to see if performing a comms reset - bail out of this partial record.
                                if (true == _slaveDevice.ShowCommsReset)
                                {
                                    strLocation = "O5a";
                                    LogFile.LogInfo("  COMMS RESET REQUIRED..");
                                    LogFile.LogInfo("  Skipping Partial Record #" + (i + 1).ToString() + " of " + numRecords.ToString());
                                }
                                else
                                {
                                    // Break and change for loop to terminate
                                    if (true == stopRequested || true == e.Cancel)
                                    {
                                        strLocation = "O5b0a";
                                        i = numRecords - 1;
                                    }

                                    strLocation = "O5b1";
                                    LogFile.LogInfo("  Writing record #" + (i + 1).ToString() + " of " + numRecords.ToString());

                                    strLocation = "O5b2";
                                    outfile.WriteLine(record);
                                    // The file is flushed after each row so that rows already
                                    // written survive an exception or a process exit.
                                    outfile.Flush();

                                    CurrentRecord = i + 1;
                                    MaxRecords = numRecords;
                                    CurrentField = -1;

                                    // wait for the metter to collect sample
                                    strLocation = "O6";
                                    // The interval is split between a blocking sleep and
                                    // clsConfig.Wait, half each. For example, 3 s gives 1500 ms
                                    // plus 1500 ms.
                                    Thread.Sleep((int)(_recordInterval * 1000) / 2);
                                    strLocation = "O7";
                                    clsConfig.Wait((int)(_recordInterval * 1000) / 2);
                                }
                            }
                        }

                    }
                    // report progress (progress bar)
                    progress = index * 100 / (readCount);
                    ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs(string.Empty, progress, null));

                    // Execution complete.  Send 100% progress bar info.
                    CurrentRecord = MaxRecords;
                    CurrentField = -1;
                    strLocation = "P";
                    LogFile.LogInfo(strFunctionName, "Done writing to Log file: " + filePath);
                }
                if (true == _boolOpenWhenComplete)
                {
                    // Only the last file is opened, and it uses the same suffix naming as the
                    // loop.
                    string filePath = _filePath.Replace(".csv", $"{readCount}.csv");
                    LogFile.LogInfo(strFunctionName, "Opening Log file: " + filePath);
                    clsConfig.ShellFile(filePath);
                }

            }
            catch (System.Exception err)
            {

                // Any exception ends every remaining file. The message reports the last
                // strLocation marker and the last file's name, not necessarily the file being
                // written.
                string strMessage = "Error Writing to Recording File, Location: " + strLocation + "; File: " + _filePath.Replace(".csv", $"{readCount}.csv");
                LogFile.LogError(strFunctionName, strMessage, err);

            }

            // Close the file we were logging data into.
            if (null != clsGlobals.CommsLogInUse)
                clsGlobals.CommsLogInUse.ErrorLog_CloseCommunicationsLog(_boolShowCommsResults);

            // Note the file transfer in the event viewer
            DeviceEvents.ExportDeviceEvent(strFunctionName, DeviceOperation.RECORDING_STOP,
                clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation,
                LogFile.LogFileCurrentLength());

            LogIsActive = false;

            ActivityHandler?.Invoke(this, new ActivityArgs(false));

            CurrentRecord = -1;
            CurrentField = -1;
        }

        /// <summary>
        /// Returns a flag indicating if the thread that do's the background work is done.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfThreadIsDone()
        {
            bool flag = backgroundWorker.IsBusy;
            // The progress counters are reset while the worker is still busy, not after it
            // finishes.
            if (flag) { CurrentRecord = -1; CurrentField = -1; }
            return !flag;

        }
    }
}
