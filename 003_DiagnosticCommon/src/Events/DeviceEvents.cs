using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Diagnostic.Common.Events
{
    /// <summary>
    /// Description of Events.
    /// </summary>
    public static class DeviceEvents
    {
        #region STATICS

        public static List<DeviceEvent> AllDeviceEvents = new List<DeviceEvent>();

        #endregion

        #region METHODS

        /// <summary>
        /// Used to Export/Copy Diagnostic Log File for Device Event, should be called in any place a
        /// Device Operation (such as Open, Close or Configure) is called to specify the Start and End
        /// Locations of the log file for the given operation. Also provides a place to manage the Diagnostic
        /// Log Export.
        /// </summary>
        /// <param name="SrcFn">Source Function Calling the Device Event Export</param>
        /// <param name="Op">Device Operation</param>
        /// <param name="Dev">Device Type</param>
        /// <param name="Ser">Device Serial Number</param>
        /// <param name="LogStartLoc">Log File Start Location for Device Event</param>
        /// <param name="LogEndLoc">Log File End Location for Device Event</param>
        public static void ExportDeviceEvent(string SrcFn, DeviceOperation Op, DeviceType Dev, string Ser, long LogStartLoc, long LogEndLoc)
        {
            // Method name used as the prefix for every log entry this method writes.
            string Function = MethodBase.GetCurrentMethod().Name;
            try
            {
                clsConfig.OutputFunction(Function, Call: true);

                DeviceOperation DevOp = DeviceOperation.NONE;
                // Only MPC_AUTOMATION_VALID is carried into UpdateLogStartLocation below. Any
                // other start operation is handed on as NONE.
                DevOp = (clsGlobals.DeviceEventStartOperation == DeviceOperation.MPC_AUTOMATION_VALID) ? DeviceOperation.MPC_AUTOMATION_VALID : DeviceOperation.NONE;
                // While an MPC_AUTOMATION_VALID cycle is open, only a VALID or ERROR operation
                // closes it and exports. Other operations skip the export but still reach
                // UpdateLogStartLocation.
                if ( (clsGlobals.DeviceEventStartOperation != DeviceOperation.MPC_AUTOMATION_VALID) ||
                     (Op == DeviceOperation.MPC_AUTOMATION_VALID ) || (Op == DeviceOperation.MPC_AUTOMATION_ERROR) )
                {
                    // Rejects a NONE operation or device and an empty or reversed log range before
                    // any file is touched.
                    if (IsDeviceEventSourceDataValid(SrcFn, Op, Dev, Ser, LogStartLoc, LogEndLoc))
                    {
                        // One Valid Automation Cycle Complete (Entire Cycle Output in Log) ==>
                        // First allocate memeory and populate Device information handler:
                        DeviceEvent ActiveEvent = new DeviceEvent(SrcFn, Op, Dev, Ser, LogStartLoc, LogEndLoc);
                        // Export the log file:
                        /// Main / Primary Export:
                        ExportLogForDeviceEvent(ref ActiveEvent);
                        /// Secondary Export:
                        DiagnosticLogExportSecondaryCopy_Network(ref ActiveEvent);
                    }
                }

                // This call is required to keep our start location up to date... 
                UpdateLogStartLocation(SrcFn + "." +  Function, DevOp);
            }
            catch (Exception ex)
            {
                // An exception anywhere above also skips UpdateLogStartLocation, so the pending
                // start location and operation stay as they were.
                string Msg = "Error Exporting Diagnostic Event:" + Environment.NewLine + string.Format("{0}:{1}:{2}:{3}:{4}", Op, Dev, Ser, LogStartLoc, LogEndLoc);
                LogFile.LogError(SrcFn + "." + Function, Msg, ex);
            } // End try-catch

        } // End public static void ExportDeviceEvent()

        /// <summary>
        /// Export Diagnostic Log for Device Event, from DeviceEventStartLogLocation to DeviceEventEndLogLocation.
        /// </summary>
        /// <param name="Event">Valid DeviceEvent class.</param>
        /// <returns>Boolean</returns>
        private static bool ExportLogForDeviceEvent(ref DeviceEvent Event)
        {
            // The caller ignores this result, so the secondary export still runs when this returns
            // false.
            string Function = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(Function, Call: true);
            try
            {
                StringBuilder Msg = new StringBuilder();

                /// Initializw Device Event Diagnostic Log File Properties:
                if (!SetDiagnosticLogFileProperties(ref Event))
                {
                    Msg = new StringBuilder("Unable to set Diagnostic Log File Properties for Event, Diagnostic Log Export Aborted.");
                    LogFile.LogWarning(Function, string.Format("{0}", Msg), Notify: false, Display: false);
                    return false;
                }

                // The slice end is fixed in Event, so entries written to the application log from
                // here on are not part of this export.
                LogFile.LogSavedStateInformation("EXPORT DIAGNOSTIC LOG FILE", Event.DiagnosticLogFileFullPath);
                
                // A successful partial export clears DeviceEventLogExportPending. That is what
                // lets the following UpdateLogStartLocation move the start forward.
                return DiagnosticLogExportPartialLog(ref Event);
            }
            catch (Exception ex)
            {
                string Msg = "Error Exporting Device Event";
                LogFile.LogError(Function, Msg, ex);
                return false;
            } // End try-catch

        } // End private bool ExportLogForDeviceEvent(ref DeviceEvent )

        /// <summary>
        /// Called before exporting Diagnostic Log File, verifies Valid DeviceType, Device Operation, Serial Number and Start & End Locations.
        /// </summary>
        /// <param name="SrcFn">Name of Source Function</param>
        /// <param name="Op">Device Operation</param>
        /// <param name="Dev">DeviceType</param>
        /// <param name="Ser">Device Serial</param>
        /// <param name="LogStartLoc">Log File Start Location for Event</param>
        /// <param name="LogEndLoc">Log FIle End Location for Event</param>
        /// <returns>boolean</returns>
        private static bool IsDeviceEventSourceDataValid(string SrcFn, DeviceOperation Op, DeviceType Dev, string Ser, long LogStartLoc, long LogEndLoc)
        {
            string Function = MethodBase.GetCurrentMethod().Name;

            clsConfig.OutputFunction(Function, Call: true);

            bool IsValid = false;
            bool Error = false;
            try
            {
                List<string> ErrMsg = new List<string>();
                List<string> WarMsg = new List<string>();

                if (Op == DeviceOperation.NONE)
                {
                    ErrMsg.Add(string.Format("Operation={0} is not valid for exporting Diagnostic Data, cannot continue.", Op));
                    Error = true;
                }

                if (Dev == DeviceType.NONE)
                {
                    ErrMsg.Add(string.Format("DeviceType={0} is not valid for exporting Diagnostic Data, cannot continue.", Dev));
                    Error = true;
                }

                // A null serial throws here and is caught below, so the event is rejected. A blank
                // serial is only a warning.
                if (Ser.Trim().Length == 0)
                    WarMsg.Add(string.Format("SerialNumber=<blank>, not good but ignoring.."));

                // Zero is a legal offset, for example an event that began when the log was empty,
                // so it only warns.
                if (LogStartLoc == 0)
                    WarMsg.Add(string.Format("LogStartLocation={0}, not good but using..", LogStartLoc));

                // Start equal to end means zero bytes to copy and is rejected as well. For
                // example, 500 to 500 fails and 500 to 501 passes.
                if (LogStartLoc >= LogEndLoc)
                {
                    ErrMsg.Add(string.Format("LogStartLocation ({0}) >= LogEndLocation ({1}) and are not valid for exporting Diagnostic Data, cannot continue.", LogStartLoc, LogEndLoc));
                    Error = true;
                }

                // All problems are collected first so that a single log call reports every one of
                // them.
                if (ErrMsg.Count > 0)
                    LogFile.LogErrorNoException(SrcFn + "." + Function, ErrMsg.ToArray(), Notify: false, Display: false);

                if (WarMsg.Count > 0)
                    LogFile.LogWarning(SrcFn + "." + Function, WarMsg.ToArray(), Notify: false, Display: false);

                if (!Error)
                {
                    IsValid = true;
                }
            }
            catch (Exception ex)
            {
                string Msg = "Error Exporting Diagnostic Event:" + Environment.NewLine + string.Format("{0}:{1}:{2}:{3}:{4}:{5}", SrcFn, Op, Dev, Ser, LogStartLoc, LogEndLoc);
                LogFile.LogError(Function, Msg, ex);
            } // End try-catch

            return IsValid;

        } // End private bool IsDeviceEventSourceDataValid()

        /// <summary>
        /// Override for DeviceEventLogExportPending button release.
        /// </summary>
        /// <param name="CallingFunction">
        /// CallingFunction: should always be passed using the
        /// "System.Reflection.MethodBase.GetCurrentMethod().Name" syntax, which will give a calling class to
        /// easily determine the details of which Class and Method is calling a given logging method.
        /// </param>
        public static void OverrideAutomationExportPending_ClearAll(string CallingFunction)
        {
            // Unconditionally drops any pending export so the next UpdateLogStartLocation records
            // a fresh start.
            string Function = MethodBase.GetCurrentMethod().Name;
            try
            {
                clsConfig.OutputFunction(Function, Call: false);

                StringBuilder Msg = new StringBuilder();
                List<string> App = new List<string>();

                Msg = new StringBuilder("Updating DeviceEventStartLogLocation: ");
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... Previous DeviceEventLogExportPending: {0}", clsGlobals.DeviceEventLogExportPending));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... Previous DeviceEventStartLogLocation: {0}", clsGlobals.DeviceEventStartLogLocation));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... Previous DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                App.Add(string.Format("{0}", Msg));

                // Device Setting Fields moved to clsGlobals.cs:
                clsGlobals.DeviceEventStartLogLocation = 0;
                // While this stays true, UpdateLogStartLocation will not move the start location,
                // so clearing it is what unblocks new events.
                clsGlobals.DeviceEventLogExportPending = false;
                clsGlobals.DeviceEventStartOperation = DeviceOperation.NONE;

                Msg = new StringBuilder(string.Format("... New DeviceEventStartLogLocation: {0}", clsGlobals.DeviceEventStartLogLocation));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... New DeviceEventLogExportPending: {0}", clsGlobals.DeviceEventLogExportPending));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... New DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                App.Add(string.Format("{0}", Msg));

                LogFile.LogInfo(CallingFunction + "." + Function, App.ToArray(), LogToScreen: false, Notify: false);
            }
            catch (Exception ex)
            {
                string Msg = "Unable to Reset Diagnostic Log Location & Operation Data";
                LogFile.LogError(CallingFunction + "." + Function, Msg, ex);
            } // End try-catch

        } // End public static void OverrideAutomationExportPending_ClearAll(string CallingFunction)

        /// <summary>
        /// Called whenever a Device Event begins/ends to update the Diagnostic Log Start Location.
        /// </summary>
        /// <param name="CallingFunction">
        /// CallingFunction: should always be passed using the
        /// "System.Reflection.MethodBase.GetCurrentMethod().Name" syntax, which will give a calling class to
        /// easily determine the details of which Class and Method is calling a given logging method.
        /// </param>
        /// <param name="Operation">Device Operation</param>
        public static void UpdateLogStartLocation(string CallingFunction, DeviceOperation Operation)
        {
            string Function = MethodBase.GetCurrentMethod().Name;
            try 
            {
                clsConfig.OutputFunction(Function, Call: true);

                StringBuilder Msg = new StringBuilder();
                List<string> App = new List<string>();

                // Only update Start Location if previous export is completed or location is set to blank (0).
                if (clsGlobals.DeviceEventLogExportPending)
                {
                    /// Pending Export:
                    Msg = new StringBuilder("Unable to Update clsGlobals.DeviceEventStartLogLocation");
                    App.Add(string.Format("{0}", Msg));
                    Msg = new StringBuilder(string.Format("... DeviceEventLogExportPending: {0}", clsGlobals.DeviceEventLogExportPending));
                    App.Add(string.Format("{0}", Msg));

                    if (clsGlobals.DeviceEventStartOperation == DeviceOperation.NONE && Operation != DeviceOperation.NONE)
                    {
                        /// Pending Export & Opertation Pending, Update Device Operation:
                        Msg = new StringBuilder("Updating DeviceEventStartOperation: ");
                        App.Add(string.Format("{0}", Msg));
                        Msg = new StringBuilder(string.Format("... Previous DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                        App.Add(string.Format("{0}", Msg));
                        clsGlobals.DeviceEventStartOperation = Operation;
                        Msg = new StringBuilder(string.Format("... New DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                        App.Add(string.Format("{0}", Msg));
                    }
                    else
                    {
                        Msg = new StringBuilder(string.Format("... DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                        App.Add(string.Format("{0}", Msg));
                    }

                    LogFile.LogInfo(CallingFunction ?? "", App.ToArray(), LogToScreen: true, Notify: false);
                    return;
                } // End if Pending Export...

                Msg = new StringBuilder("Updating DeviceEventStartLogLocation: ");
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... Previous DeviceEventStartLogLocation: {0}", clsGlobals.DeviceEventStartLogLocation));
                App.Add(string.Format("{0}", Msg));

                // The current application log length is the offset where the next entry will be
                // written. For example, with a 12,345-byte log, the event slice starts at byte
                // 12,345.
                clsGlobals.DeviceEventStartLogLocation = (int)LogFile.LogFileCurrentLength();
                // Blocks further start updates until DiagnosticLogExportPartialLog succeeds or
                // OverrideAutomationExportPending_ClearAll runs.
                clsGlobals.DeviceEventLogExportPending = true;
                clsGlobals.DeviceEventStartOperation = Operation;

                Msg = new StringBuilder(string.Format("... New DeviceEventStartLogLocation: {0}", clsGlobals.DeviceEventStartLogLocation));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... DeviceEventLogExportPending: {0}", clsGlobals.DeviceEventLogExportPending));
                App.Add(string.Format("{0}", Msg));
                Msg = new StringBuilder(string.Format("... DeviceEventStartOperation: {0}", clsGlobals.DeviceEventStartOperation));
                App.Add(string.Format("{0}", Msg));

                LogFile.LogInfo(CallingFunction + "." + Function, App.ToArray(), LogToScreen: true, Notify: false);
            }
            catch (Exception ex)
            {
                string Msg = "Unable to Set Log Start Location based on Current Log File Size";
                LogFile.LogError(Function, Msg, ex);
            }

        } // End void UpdateLogStartLocation(DeviceOperation Operation)

        /// <summary>
        /// Initialize Current Device Event Properties
        /// </summary>
        /// <param name="Event">Device Event to Initialize</param>
        /// <returns>Boolean</returns>
        private static bool SetDiagnosticLogFileProperties(ref DeviceEvent Event)
        {
            string Function = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(Function, Call: true);

            bool IsValid = false;
            bool Error = false;

            try
            {
                List<string> ErrMsg = new List<string>();
                List<string> WarMsg = new List<string>();

                string DocDir = clsConfig.UserDocumentsGUILogsDiagnosticLogsFolder;
                string Prog = "DiagnosticGUI";
                DeviceType Dev = Event.Device;
                DeviceOperation Op = Event.Operation;
                string Ser = Event.SerialNumber;
                DeviceAbbreviation DevAb = DeviceAbbreviation.NONE;
                DeviceOpAbbreviation OpAb = DeviceOpAbbreviation.NONE;
                string DiagFn = "";
                string DiagFp = "";

                string UserDocsGUILogDiagnosticLogsFolder = clsConfig.CheckDir(DocDir);
                if (!clsConfig.IsDirectoryValid(UserDocsGUILogDiagnosticLogsFolder))
                {
                    ErrMsg.Add("Diagnostic Log Folder '" + UserDocsGUILogDiagnosticLogsFolder + "' is not valid, cannot continue.");
                    Error = true;
                }

                if (Prog.Trim().Length == 0)
                {
                    ErrMsg.Add("Program.Trim() length == 0, cannot continue.");
                    Error = true;
                }

                // Only the file name uses the placeholder. Event.SerialNumber keeps its original
                // value.
                if (Ser.Trim().Length == 0)
                {
                    WarMsg.Add("Serial.Trim() length == 0, using --BLANK--");
                    Ser = "--BLANK--";
                }

                if (Dev == DeviceType.NONE)
                {
                    ErrMsg.Add(string.Format("Device '{0}' is not valid, cannot continue.", Dev));
                    Error = true;
                }
                else { Enum.TryParse(((int) Dev).ToString(), out DevAb); }

                // DeviceAbbreviation
                if (DevAb == DeviceAbbreviation.NONE)
                {
                    ErrMsg.Add(string.Format("DeviceAbbreviation '{0}' is not valid, cannot continue.", DevAb));
                    Error = true;
                }
                if (Op == DeviceOperation.NONE)
                {
                    ErrMsg.Add(string.Format("DeviceOperation '{0}' is not valid, cannot continue.", Op));
                    Error = true;
                }
                else { Enum.TryParse(((int) Op).ToString(), out OpAb); }

                // OperationAbbreviation:
                if (OpAb == DeviceOpAbbreviation.NONE)
                {
                    ErrMsg.Add(string.Format("OperationAbbreviation '{0}' is not valid, cannot continue.", OpAb));
                    Error = true;
                }

                if (!Error)
                {
                    // An empty result from CheckDir is treated as failure below.
                    string UserDocsGUILogDiagnosticLogsFolderFixed = clsConfig.CheckDir(UserDocsGUILogDiagnosticLogsFolder);
                    if (UserDocsGUILogDiagnosticLogsFolderFixed.Length == 0)
                    {
                        ErrMsg.Add("Unable to Verify Diagnostic Log Folder '" + UserDocsGUILogDiagnosticLogsFolder + "'==>'" + UserDocsGUILogDiagnosticLogsFolderFixed + "', cannot continue.");
                        Error = true;
                    }
                    else
                    {

                        // The name has the form
                        // DiagnosticGUI_<DevAb>_<Ser>_<OpAb>_yyyyMMdd_HHmmss.log.txt. Because the
                        // stamp has one-second resolution, events with the same device, serial and
                        // operation in the same second share a file.
                        DiagFn = clsConfig.RemoveInvalidFileNamePathCharacters(String.Format("{0}_{1}_{2}_{3}_{4}", Prog, DevAb, Ser, OpAb, Event.CreatedAt.ToString("yyyyMMdd_HHmmss", null)) + ".log.txt");

                        // Plain concatenation relies on the folder returned by CheckDir ending in
                        // a path separator.
                        DiagFp = UserDocsGUILogDiagnosticLogsFolderFixed + DiagFn;

                        Event.SetDiagnosticFile(UserDocsGUILogDiagnosticLogsFolderFixed, DiagFn, DiagFp);
                    }
                }

                if (ErrMsg.Count > 0)
                    LogFile.LogErrorNoException(Function, ErrMsg.ToArray(), Notify: false, Display: false);
                if (WarMsg.Count > 0)
                    LogFile.LogWarning(Function, WarMsg.ToArray(), Notify: false, Display: false);

                if (!Error)
                {
                    IsValid = true;
                }
            }
            catch (Exception ex)
            {
                string Msg = "Error Initializing Diagnostic Log File Properties";
                LogFile.LogError(Function, Msg, ex);
            } // End try-catch

            return IsValid;

        } // End private bool SetDiagnosticLogFileProperties(ref Event)

        /// <summary>
        /// Exports Diagnostic Log File based on the current Start & End Log File Locations in the Log File.
        /// </summary>
        /// <param name="Event">Device Event</param>
        /// <returns></returns>
        private static bool DiagnosticLogExportPartialLog(ref DeviceEvent Event)
        {
            string Function = MethodBase.GetCurrentMethod().Name;
            bool Result = false;

            try
            {
                clsConfig.CheckDir(Event.DiagnosticLogFileFolder);

                // Getting current length of output Diagnostic Log File for proper seek start location in Diagnostic Log Export file:
                int CurrLogFileStartLocation = 0;
                // The existing size of the output file becomes the write offset, so a repeated
                // export to the same name appends instead of overwriting.
                CurrLogFileStartLocation = (int)clsConfig.GetFileinfoForPath(Event.DiagnosticLogFileFullPath).Length;

                LogFile.LogInfo(Function, "Exporting Diagnostic Log: " + Event.DiagnosticLogFileFullPath, LogToScreen: true, Notify: false);

                // FileShare.ReadWrite lets the logger keep writing the application log while this
                // slice is read.
                using (FileStream Input = File.Open(clsConfig.GetApplicationLogFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream Output = File.OpenWrite(Event.DiagnosticLogFileFullPath))
                {
                    BinaryReader InReader = new BinaryReader(Input);
                    BinaryWriter OutWriter = new BinaryWriter(Output);

                    // The slice length is end minus start. For example, start 1,000 and end 4,500
                    // copy 3,500 bytes.
                    long ReadFromStartLocation = Event.LogFileEndLocation - Event.LogFileStartLocation;   // End - Start
                    byte[] ReadData = new byte[ReadFromStartLocation];
                    long SeekFilePosLocation = Event.LogFileStartLocation;
                    long SeekFilePosOutput = CurrLogFileStartLocation;

                    // Seek in Source File to Diagnostic Event Start location:
                    Input.Seek(SeekFilePosLocation, SeekOrigin.Begin);
                    // ReadBytes returns fewer bytes if the log is shorter than the end location,
                    // and only those bytes are written.
                    ReadData = InReader.ReadBytes((int)ReadFromStartLocation);
                    // Seek to next block in output file
                    Output.Seek(SeekFilePosOutput, SeekOrigin.Begin);
                    OutWriter.Write(ReadData);
                }

                // Cleared only after the copy succeeds. On failure the start location stays pinned
                // for the next event.
                clsGlobals.DeviceEventLogExportPending = false;

                Result = true;
            }
            catch (Exception ex)
            {
                string Msg = "Error Exporting Diagnostic Log..";
                LogFile.LogError(Function, Msg, ex);
            } // End try-catch

            return Result;

        } // End private bool DiagnosticLogExportPartialLog(DeviceEvent Event)

        /// <summary>
        /// Sets to true when CopyFileAsync IO operation failed with an error.
        /// </summary>
        private static bool CopyFileAsyncError { get; set; } = false;
        /// <summary>
        /// Sets to true when CopyFileAsync IO operation has completed, one way or another.
        /// </summary>
        private static bool CopyFileAsyncComplete { get; set; } = false;
        /// <summary>
        /// Sets to true when CopyFileAsync completed and the destination file is valid.
        /// </summary>
        private static bool CopyFileAsyncValid { get; set; } = false;
        /// <summary>
        /// Exports Diagnostic Log File based on the current Start & End Log File Locations in the Log File... Remote location folder.
        /// </summary>
        /// <param name="Event">Device Event</param>
        /// <returns></returns>
        private static bool DiagnosticLogExportSecondaryCopy_Network(ref DeviceEvent Event)
        {
            string Function = MethodBase.GetCurrentMethod().Name;
            bool Result = false;
            bool Error = false;

            try
            {
                List<string> ErrMsg = new List<string>();
                List<string> WarMsg = new List<string>();

                // Check for Blank Diagnostic Log Configured Save location:
                if (clsGlobals.DiagnosticLogSecondaryLocation.Trim().Length == 0)
                {
                    LogFile.LogInfo(Function, "No Diagnostic Log Secondary Export Folder Configured, skipping Secondary Export.", LogToScreen: true, Notify: false);
                    return false;
                }

                // Environment & Device Info:
                string Diaglog = Event.DiagnosticLogFileFullPath;
                string DiagnosticLocation = clsConfig.FormatDirectory(clsGlobals.DiagnosticLogSecondaryLocation);
                // A trailing backslash is required because the month folder and file name are
                // appended by concatenation.
                string DiagRoot = DiagnosticLocation.EndsWith("\\") == true ? DiagnosticLocation : DiagnosticLocation + "\\";

                // Folders & File Names
                string FinalYear = Event.CreatedAt.ToString("yyyy-MM");
                // Copies are grouped into one subfolder per month, named by the yyyy-MM format of
                // the event's creation time.
                string FinalFolderMonth = DiagRoot + FinalYear + "\\";

                LogFile.LogInfo(Function, "Confirming Secondary Final Diagnostic Log Folder '" + FinalFolderMonth + "' exists..", LogToScreen: true, Notify: false);
                clsConfig.CheckDir(FinalFolderMonth);

                if (!clsConfig.IsDirectoryValid(FinalFolderMonth))
                {
                    ErrMsg.Add("Diagnostic Log Secondary Export Folder '" + FinalFolderMonth + "' does not exist, cannot continue.");
                    Error = true;
                }
                else if (!clsConfig.IsFileValid(Diaglog))
                {
                    ErrMsg.Add("Diagnostic Log Source File '" + Diaglog + "' is not a valid file, cannot continue.");
                    Error = true;
                }
                else
                {
                    // The destination uses the same file name as the primary export.
                    string FinalFileNetwork = FinalFolderMonth + Event.DiagnosticLogFileNameOnly;
                    // CopyFileAsync resets its flags before its first await, so the loop below
                    // never sees a stale Complete from a previous copy.
                    CopyFileAsync(Diaglog, FinalFileNetwork);
                    // CopyFileAsync is async void, so completion is polled through the static
                    // flags once per second, logging a warning each time.
                    while (!CopyFileAsyncComplete)
                    {
                        LogFile.LogWarning(Function, "Waiting for Secondary Diagnostic Export to finish....'" + FinalFileNetwork + "'.", LogToScreen: true, Notify: false);
                        clsConfig.Wait(1000);
                    }
                    // An exception inside the copy leaves CopyFileAsyncValid false, so copy
                    // failures are reported by this first branch.
                    if (!CopyFileAsyncValid)
                    {
                        ErrMsg.Add("Creation of Diagnostic Log Secondary Export File '" + FinalFileNetwork + "' completed without error, but FAILED.  Check Log for more information.");
                        Error = true;
                    }
                    else if (CopyFileAsyncError)
                    {
                        ErrMsg.Add("Creation of Diagnostic Log Secondary Export File '" + FinalFileNetwork + "' FAILED with ERRORS.  Check Log for more information.");
                        Error = true;
                    }
                    else if (!clsConfig.IsFileValid(FinalFileNetwork))
                    {
                        ErrMsg.Add(new string('*', 80));
                        ErrMsg.Add("Creation of Diagnostic Log Secondary Export File '" + FinalFileNetwork + "' completed and returned VALID, but FAILED!!!.");
                        ErrMsg.Add("EXAMINE THE LOG FOR CAUSES AND VERIFY THE EXPORT PATH DOES NOT REQUIRE ALTERNATE PERMISSIONS.");
                        Error = true;
                    }
                    else
                    {
                        LogFile.LogInfo(Function, "Creation of Diagnostic Log Secondary Export File '" + FinalFileNetwork + "' complete.", LogToScreen: true, Notify: false);
                    }
                }

                if (ErrMsg.Count > 0)
                    LogFile.LogErrorNoException(Function, ErrMsg.ToArray(), Notify: false, Display: false);
                if (WarMsg.Count > 0)
                    LogFile.LogWarning(Function, WarMsg.ToArray(), Notify: false, Display: false);

                if (!Error)
                {
                    Result = true;
                }
            }
            catch (Exception ex)
            {
                string Msg = "Error Exporting Diagnostic Log..";
                LogFile.LogError(Function, Msg, ex);
            } // End try-catch

            return Result;

        } // End private bool DiagnosticLogExportSecondaryCopy_Network()

        /// <summary>
        /// It reports only through the shared static flags, so one copy can be tracked at a time.
        /// Exceptions never escape this method.
        /// </summary>
        private static async void CopyFileAsync(string SourcePath, string DestinationPath)
        {
            string Function = MethodBase.GetCurrentMethod().Name;

            try
            {
                CopyFileAsyncComplete = false;
                CopyFileAsyncError = false;
                CopyFileAsyncValid = false;

                using (Stream source = File.OpenRead(SourcePath))
                using (Stream destination = File.Create(DestinationPath))
                    await source.CopyToAsync(destination);

                // Set CopyFileAsyncValid based on file verification...
                if (clsConfig.IsFileValid(DestinationPath))
                {
                    CopyFileAsyncValid = true;
                }
            }
            catch (Exception ex)
            {
                string Msg = "Error Exporting Secondary Diagnostic Log: await source.CopyToAsync(" + SourcePath + ", " + DestinationPath + ")";
                LogFile.LogError(Function, Msg, ex);
                CopyFileAsyncError = true;
            }
            finally
            {
                // Set on both success and failure; without it the wait loop in the caller would
                // never end.
                CopyFileAsyncComplete = true;
            }

        } // End private async void CopyFileAsync(string SourcePath, string DestinationPath)

        #endregion

    } // End public static class DeviceEvents

} // End namespace
