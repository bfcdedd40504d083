/*
 * Holds process-wide device, port, logging and UI-suppression state as static members, and tracks
 * the last completed manufacturing step. A step arrives as a numeric string or as a combo-box
 * index and is turned into a ManufacturingSteps value. SetDeviceManufacturingStepComplete_FromEnum
 * then records that value, works out the text for the next step, sets whether the step is editable
 * and pushes both into the caller's IManufacturingDetails. Step descriptions come from a worksheet
 * pick list when it holds at least as many entries as the built-in table, and from that table
 * otherwise. Writes to the details object are bracketed by the ManufacturingStepIgnoreIndexChanges
 * flag, and most methods log exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows;

using Serilog;
using Serilog.Core;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Util;

namespace Diagnostic.Common
{
    /// <summary>
    /// Shared static state. The fields are plain public fields, so any code can read or overwrite
    /// them. Nothing in this class locks them or resets them between sessions.
    /// </summary>
    public static class clsGlobals
    {
        public static CommunicationsLog CommsLogInUse = null;
        public static Guid ScriptSessionGuid;

        public static long SerilogInitialFileLength = 0;
        public static int LastLogStartLocation = 0;

        public static string COMPortInUseName = "";
        public static string COMPortInUseBaudRate = "";
        public static bool COMPortInUseIsUSB = false;

        public static bool IsSimulationActive = false;

        public static string DeviceMacID = "";
        public static string DeviceSerialNumber = "";
        public static DeviceType DeviceType = DeviceType.NONE;
        public static MeterType DeviceMeterType = MeterType.NONE;
        public static string DevicePipeSize = "";

        public static string DeviceProfile = string.Empty;

        public static int DeviceEventStartLogLocation = 0;
        public static bool DeviceEventLogExportPending = false;
        public static DeviceOperation DeviceEventStartOperation = DeviceOperation.NONE;

        public static string ElbowObstructionType = "";
        public static string ElbowObstructionDistance = "";
        public static string ElbowOrientation = "";

        /// <summary>
        /// Public field with a matching setter below. Code can either assign the field directly or
        /// call SetElbowIgnoreIndexChanges; both have the same effect.
        /// </summary>
        public static bool ElbowIgnoreIndexChanges = false;

        /// <summary>
        /// The inequality check only skips a redundant store. The method has no side effects, so it
        /// behaves exactly like assigning ElbowIgnoreIndexChanges.
        /// </summary>
        public static void SetElbowIgnoreIndexChanges(bool Ignore)
        {
            if (ElbowIgnoreIndexChanges != Ignore)
            {
                ElbowIgnoreIndexChanges = Ignore;
            }
        }

        /// <summary>
        /// Resolves the attribute named for "fmadjustedvoltage" for the given firmware version and
        /// discards the label that the same lookup produces.
        /// </summary>
        public static string GetAdjustedVoltageVariableName(string FirmwareVersion, clsCSVDatabase CSVDatabase)
        {
            return clsConfig.GetAttributeNameBasedOnVersion("fmadjustedvoltage", FirmwareVersion, CSVDatabase, out string _);
        }

        /// <summary>
        /// Runs the same lookup as GetAdjustedVoltageVariableName but returns the label out-value.
        /// A caller that needs both the name and the label therefore does the lookup twice.
        /// </summary>
        public static string GetAdjustedVoltageVariableLabel(string FirmwareVersion, clsCSVDatabase CSVDatabase)
        {
            clsConfig.GetAttributeNameBasedOnVersion("fmadjustedvoltage", FirmwareVersion, CSVDatabase, out string LabelReturned);
            return LabelReturned;
        }

        #region Manufacturing Step

        /// <summary>
        /// Raised around programmatic writes to IManufacturingDetails.CompleteStep in
        /// ManufacturingStep. Code that reacts to selection changes can check it to tell those
        /// writes apart from other changes.
        /// </summary>
        public static bool ManufacturingStepIgnoreIndexChanges { get; private set; } = false;

        public static void SetManufacturingStepIgnoreIndexChanges(bool Ignore)
        {
            if (ManufacturingStepIgnoreIndexChanges != Ignore)
            {
                ManufacturingStepIgnoreIndexChanges = Ignore;
            }
        }
        #endregion

        /// <summary>
        /// Set only through SetAutomationIgnoreTabChanges, which, like the other setters here,
        /// assigns the value when it differs.
        /// </summary>
        public static bool AutomationIgnoreTabChanges { get; private set; } = false;

        public static void SetAutomationIgnoreTabChanges(bool Enable)
        {
            if (AutomationIgnoreTabChanges != Enable)
            {
                AutomationIgnoreTabChanges = Enable;
            }
        }

        public static string DiagnosticLogSecondaryLocation { get; private set; } = "";
        public static string pipeConfigType = "";

        /// <summary>
        /// Returns true only when a non-blank folder passes clsConfig.IsDirectoryValid and is
        /// stored, even if it equals the current value. A blank folder clears the location and
        /// returns false. An invalid folder leaves the previous location in place and returns
        /// false.
        /// </summary>
        public static bool SetDiagnosticLogSecondaryLocation(string CallingFunction, string Folder)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;

            bool bDiagnosticLogSecondaryLocationHasChanged = false;  //Return

            try
            {
                // A null Folder throws here. The exception is caught below, which logs it and
                // returns false, so the stored location is left unchanged.
                if (Folder.Length == 0)
                {
                    LogFile.LogInfo(stringFunction, "DiagnosticLogSecondaryLocation is <Blank>");

                    DiagnosticLogSecondaryLocation = ""; //Blank out Global Var

                    return false;
                }
                LogFile.LogInfo(stringFunction, "Verifying Parameter: new DiagnosticLogSecondaryLocation:" + Folder, true);

                // The path is first passed through clsConfig.CheckDir, and it is that result, not
                // the raw Folder, that is validated and stored.
                string NewTestFolder = clsConfig.CheckDir(Folder);
                if (clsConfig.IsDirectoryValid(NewTestFolder))
                {
                    DiagnosticLogSecondaryLocation = NewTestFolder;
                    bDiagnosticLogSecondaryLocationHasChanged = true;
                }
                else
                {
                    LogFile.LogInfo(stringFunction, "New DiagnosticLogSecondaryLocation '" + NewTestFolder + "' is not valid and will not be updated.");
                }
            }
            catch (Exception Ex)
            {
                // CallingFunction is used only to prefix this error entry. The success and blank
                // paths log under this method's name alone.
                string LogMessage = "Loading and Verifying Diagnostic Log Secondary Location: " + Folder;
                LogFile.LogError(CallingFunction + "." + stringFunction, LogMessage, Ex);
                LogFile.LogWarning(stringFunction, "DiagnosticLogSecondaryLocation:" + DiagnosticLogSecondaryLocation);
            }
            return bDiagnosticLogSecondaryLocationHasChanged;
        }
    }

    /// <summary>
    /// Tracks the device's last completed manufacturing step, the text shown for the next step, and
    /// whether the step may be edited. It also holds the two step tables used to describe steps.
    /// </summary>
    public static class ManufacturingStep
    {
        #region "Manufacturing Step Complete"

        public static bool DeviceManufacturingStepEditable { get; private set; } = false;
        /// <summary>
        /// Set on every call to SetDeviceManufacturingStepComplete_FromEnum to the exact Step
        /// passed in, including FIRMWARE_VALUE_INVALID. The value written to the UI can differ from
        /// it.
        /// </summary>
        public static ManufacturingSteps DeviceManufacturingStepComplete { get; private set; } = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
        public static string DeviceManufacturingStepNext { get; private set; } = "";

        /// <summary>
        /// Replaced wholesale by SetDeviceManufacturingStepsFromPickList. The lookups use it
        /// instead of the hard-coded table once it holds at least 8 entries.
        /// </summary>
        public static Dictionary<int, string> DeviceManufacturingStepsFromPickList { get; private set; } = new Dictionary<int, string>();
        /// <summary>
        /// Fallback table with 8 entries. Keys go from 0 to 70 in steps of 10, and each value
        /// repeats its key before the colon, which matches the format the pick-list parser expects.
        /// </summary>
        public static Dictionary<int, string> DeviceManufacturingStepsHardCoded { get; private set; } = new Dictionary<int, string>
        {
                {   0, "0: No Step Completed" },
                {  10, "10: Pre-Calibration Configuration" },
                {  20, "20: Analog Calibration" },
                {  30, "30: Zero Calibration" },
                {  40, "40: Flow Calibration" },
                {  50, "50: Flow Verification" },
                {  60, "60: Post-Calibration Configuration" },
                {  70, "70: Final Dump" }
        };

        /// <summary>
        /// Rebuilds the pick-list table from worksheet cells. The first element is skipped. Each
        /// remaining cell is split on ':', its leading number becomes the key, and the whole cell
        /// text is kept as the value. For example, "20: Analog Calibration" becomes key 20.
        /// </summary>
        public static bool SetDeviceManufacturingStepsFromPickList(string callingFunction, string[] pickListFieldsFromExcelWorksheet)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, false);

            // The joined text is built before the try block so that the catch can log the full
            // input list.
            string theList = string.Join(", ", pickListFieldsFromExcelWorksheet);
            bool bResult = false;
            try
            {
                // The old table is discarded before parsing. If a later cell fails, the table
                // keeps only the entries added before the failure.
                DeviceManufacturingStepsFromPickList = new Dictionary<int, string>();
                int Index = -1;
                foreach (string s in pickListFieldsFromExcelWorksheet)
                {
                    Index += 1;

                    if (Index > 0)
                    {
                        string[] Items = s.Split(':');
                        // int.Parse throws on a non-numeric prefix, and Dictionary.Add throws on a
                        // repeated key. Either exception ends the loop and goes to the catch.
                        DeviceManufacturingStepsFromPickList.Add(int.Parse(Items[0]), s);
                    }
                }
            }
            catch (Exception Ex)
            {
                LogFile.LogErrorNoException(callingFunction + "." + stringFunction, "MfgLastStepList:" + theList);
                string msg = "Processing string[] of PickList (above) for MfgLastStepList from Attribute Database, Cannot continue.";
                LogFile.LogError(callingFunction + "." + stringFunction, msg, Ex);
            }
            return bResult;
        }

        /// <summary>
        /// Changes the editable flag and logs the transition only when the new value differs.
        /// Setting the same value again is silent.
        /// </summary>
        private static void SetDeviceManufacturingStepEditable(string CallingFunction, bool IsEditable)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, true);

            bool bCurrState = DeviceManufacturingStepEditable;

            // The message records the state before the change, because it is built before the
            // property is overwritten.
            StringBuilder sbStateChangeMsg = new StringBuilder(
                                                string.Format("Updating DeviceManufacturingStepEditable: " +
                                                    "Current:{0}, New:{1}",
                                                    bCurrState, IsEditable)); //For logging, Temp buffer

            try
            {
                if (DeviceManufacturingStepEditable == IsEditable)
                {
                    return;
                }

                DeviceManufacturingStepEditable = IsEditable;

                LogFile.LogInfo(CallingFunction + "." + stringFunction, string.Format("{0}", sbStateChangeMsg), true);
            }
            catch (Exception ex)
            {
                string ExceptionMsg = string.Format("{0}", sbStateChangeMsg);
                LogFile.LogError(CallingFunction + "." + stringFunction, ExceptionMsg, ex);
            }
        }

        /// <summary>
        /// Central step update. It stores Step, chooses the next-step text and the value to
        /// display, and sets the editable flag. It then writes CompleteStep and Label into
        /// manufacturingDetails. NewStepValue is the step's integer as text for real steps, and
        /// stays blank for NOT_IMPLEMENTED_IN_FIRMWARE and FIRMWARE_VALUE_INVALID.
        /// </summary>
        private static void SetDeviceManufacturingStepComplete_FromEnum(string callingFunction, ManufacturingSteps Step, string InvalidStep, IManufacturingDetails manufacturingDetails, out string NewStepValue)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, true);

            ManufacturingSteps CurrCompleteStep = DeviceManufacturingStepComplete;
            NewStepValue = ""; //<blank>, but initialize the out variable

            try
            {
                // Stored before the case analysis, so the property holds the new step even if a
                // later write to manufacturingDetails throws.
                DeviceManufacturingStepComplete = Step;

                ManufacturingSteps ValueForCurrCompleteStep = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
                bool bManuStepIsValid = false;

                if (Step == ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE)
                {
                    DeviceManufacturingStepNext = "N/A";

                    ValueForCurrCompleteStep = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
                    bManuStepIsValid = false;
                    ValueForCurrCompleteStep = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
                    bManuStepIsValid = false;
                }
                else if (Step == ManufacturingSteps.FIRMWARE_VALUE_INVALID)
                {
                    // InvalidStep is embedded as given. Every caller shown passes "", so the label
                    // reads "CURRENT STEP IS INVALID: ''". The displayed step falls back to
                    // NOT_IMPLEMENTED_IN_FIRMWARE.
                    DeviceManufacturingStepNext = "CURRENT STEP IS INVALID: '" + InvalidStep + "'";
                    ValueForCurrCompleteStep = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
                    bManuStepIsValid = false;
                }
                else if (Step == ManufacturingSteps.FINAL_DUMP_COMPLETE)
                {
                    // Final step: no next step is looked up, and the fixed label "READY TO SHIP"
                    // is used instead.
                    NewStepValue = ((int)Step).ToString();

                    DeviceManufacturingStepNext = "READY TO SHIP";

                    ValueForCurrCompleteStep = Step;
                    bManuStepIsValid = true;
                }
                else
                {
                    NewStepValue = ((int)Step).ToString();

                    // The next-step text is the description of Step.Next(), looked up by its
                    // integer value. For example, if Next() returns the step whose value is 30,
                    // the hard-coded table gives "30: Zero Calibration". An unknown value gives
                    // "".
                    DeviceManufacturingStepNext = GetDescriptionForLastStepValue(stringFunction, ((int)Step.Next()).ToString());

                    ValueForCurrCompleteStep = Step;
                    bManuStepIsValid = true;

                    SetDeviceManufacturingStepEditable(stringFunction, true);

                    // The ignore flag is raised only around the CompleteStep assignment, so the
                    // selection change this causes can be recognised as programmatic.
                    clsGlobals.SetManufacturingStepIgnoreIndexChanges(true);
                    manufacturingDetails.CompleteStep = Step;
                    clsGlobals.SetManufacturingStepIgnoreIndexChanges(false);
                }

                // For valid steps, editability is enabled here. In the general branch it was
                // already enabled above, so this call logs nothing.
                if (bManuStepIsValid)
                {
                    //Enable drop-down combobox: manually controlled on main form.
                    SetDeviceManufacturingStepEditable(stringFunction, true);
                }


                //Put this where we can make sure the update IS correct...
                clsGlobals.SetManufacturingStepIgnoreIndexChanges(true);
                // Every path writes CompleteStep here, so the UI always shows
                // ValueForCurrCompleteStep. Invalid input therefore displays
                // NOT_IMPLEMENTED_IN_FIRMWARE rather than the stored FIRMWARE_VALUE_INVALID.
                manufacturingDetails.CompleteStep = ValueForCurrCompleteStep;
                clsGlobals.SetManufacturingStepIgnoreIndexChanges(false);

                if (!bManuStepIsValid)
                {
                    SetDeviceManufacturingStepEditable(stringFunction, false);
                }

                // The label is written last, after the step value, and carries the next-step text
                // chosen above.
                manufacturingDetails.Label = DeviceManufacturingStepNext;


                LogFile.LogInfo(stringFunction, string.Format("DeviceManufacturingStepComplete: {0}", DeviceManufacturingStepComplete), true);
                LogFile.LogInfo(stringFunction, "DeviceManufacturingStepNext: " + DeviceManufacturingStepNext, true);
            }
            catch (Exception Ex)
            {
                string LogMessage = string.Format("Updating DeviceManufacturingStepComplete from Enum: " +
                    "Current:{0}, New:{1}", CurrCompleteStep, Step);

                LogFile.LogError(callingFunction + "." + stringFunction, LogMessage, Ex);
            }
        }

        /// <summary>
        /// Converts a step string into a ManufacturingSteps value and applies it. Strings that
        /// Enum.TryParse rejects, such as "abc" or null, are recorded as FIRMWARE_VALUE_INVALID.
        /// </summary>
        public static void SetDeviceManufacturingStepComplete_FromStringInt(string CallingFunction, string StepCompleteValueInt, IManufacturingDetails manufacturingDetails)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, true);

            try
            {
                // Enum.TryParse accepts member names as well as numbers, and it also succeeds for
                // integers that no member defines. For example, "25" parses, takes the general
                // branch, and gets a next-step description of "" if Next() yields no table key.
                if (Enum.TryParse(StepCompleteValueInt, out ManufacturingSteps ManuStep) == false)
                {
                    LogFile.LogErrorNoException(stringFunction, "Unable to Parse " + StepCompleteValueInt + ", Not a valid Enum Value.");

                    SetDeviceManufacturingStepComplete_FromEnum(stringFunction, ManufacturingSteps.FIRMWARE_VALUE_INVALID, "", manufacturingDetails, out string _);
                    return;
                }

                SetDeviceManufacturingStepComplete_FromEnum(stringFunction, ManuStep, "", manufacturingDetails, out string _);
            }
            catch (Exception Ex)
            {
                string LogMessage = "Updating DeviceManufacturingStepComplete from String, New:" + StepCompleteValueInt;

                LogFile.LogError(CallingFunction + "." + stringFunction, LogMessage, Ex);
            }
        }

        /// <summary>
        /// Maps a combo-box index to a step by multiplying it by 10, applies that step, and returns
        /// its integer text through the out parameter. The method returns true once the update has
        /// been attempted. For example, index 3 becomes "30".
        /// </summary>
        public static bool GetDeviceMfgStepComplString_FromIndex(string CallingFunction, int ComboBoxLastStepBoxIndex, IManufacturingDetails manufacturingDetails, out string DeviceManufacturingStepCompleteIntString)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, true);

            DeviceManufacturingStepCompleteIntString = "";
            bool bReturn = false;

            try
            {
                // The upper bound is the number of enum names, inclusive. Only indexes outside
                // that range are rejected here; the lower bound is 0.
                if (ComboBoxLastStepBoxIndex < 0 || ComboBoxLastStepBoxIndex > Enum.GetNames(typeof(ManufacturingSteps)).Length)
                {
                    LogFile.LogErrorNoException(stringFunction, string.Format("Unable to Parse LastMfgStepIndex from ComboBox: {0}, Not a valid Enum Index.", ComboBoxLastStepBoxIndex));
                    return false;
                }

                // The step value is the index times 10, which matches the 10-step spacing of the
                // hard-coded table.
                if (Enum.TryParse((ComboBoxLastStepBoxIndex * 10).ToString(), out ManufacturingSteps ManuStepValue) == false)
                {
                    LogFile.LogErrorNoException(stringFunction, string.Format("Unable to Parse LastMfgStepIndex from ComboBox: {0}, Is not a valid Enum.", (ComboBoxLastStepBoxIndex * 10)));
                    return false;
                }

                LogFile.LogInfo(stringFunction, string.Format("Preparing to Update mfgLastStepComplete: {0}", ManuStepValue), false);

                // The out value from the update is passed straight back to the caller. It is empty
                // when the resulting step is not a real step.
                SetDeviceManufacturingStepComplete_FromEnum(CallingFunction + "." + stringFunction, ManuStepValue, "", manufacturingDetails, out string Irrelevant);
                DeviceManufacturingStepCompleteIntString = Irrelevant;

                bReturn = true;
            }
            catch (Exception Ex)
            {
                string LogMessage = "Parsing mfgLastStepComplete from ComboBoxIndex: " + ComboBoxLastStepBoxIndex;

                LogFile.LogError(CallingFunction + "." + stringFunction, LogMessage, Ex);
            }

            return bReturn;
        }
        #endregion

        /// <summary>
        /// Runs the NOT_IMPLEMENTED_IN_FIRMWARE path, which sets the next text to "N/A", makes the
        /// step non-editable and writes the details. It then clears the details label.
        /// </summary>
        public static void InitializeManufacturingData(string CallingFunction, IManufacturingDetails manufacturingDetails)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;
            clsConfig.OutputFunction(stringFunction, true);

            try
            {
                System.Windows.Controls.TextBox TextLabel = new System.Windows.Controls.TextBox();

                SetDeviceManufacturingStepComplete_FromEnum(stringFunction, ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE, "", manufacturingDetails, out string _);
                manufacturingDetails.CompleteStep = ManufacturingSteps.NOT_IMPLEMENTED_IN_FIRMWARE;
                // Overrides the "N/A" label that the call above wrote, so the UI starts with an
                // empty label while DeviceManufacturingStepNext stays "N/A".
                manufacturingDetails.Label = string.Empty;
            }
            catch (Exception Ex)
            {
                string LogMessage = "Initialzing DeviceManufacturingStepComplete and DeviceManufacturingStepNext";

                LogFile.LogError(CallingFunction + "." + stringFunction, LogMessage, Ex);
            }
        }

        /// <summary>
        /// Fills a WPF combo box with the step descriptions on its dispatcher thread. A null combo
        /// box does nothing.
        /// </summary>
        public static void PopulateAvailableManufacturingStates(System.Windows.Controls.ComboBox cbo)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;

            // Dispatcher.Invoke runs the lambda synchronously on the UI thread. The method returns
            // only after the items are in place, and exceptions are logged inside the lambda.
            cbo?.Dispatcher.Invoke(
                new Action(() =>
                {
                    try
                    {
                        cbo.Items.Clear();

                        List<string> sManufacturingSteps = Get_ListString_Of_Valid_ManufacturingStates();

                        foreach (string s in sManufacturingSteps)
                        {
                            cbo.Items.Add(s);
                        }

                        // EndInit is called without a matching BeginInit in this method.
                        cbo.EndInit();
                    }
                    catch (Exception Ex)
                    {
                        string LogMessage = "Error Populating Manufacturing States in ComboBox";

                        LogFile.LogError(stringFunction, LogMessage, Ex);
                    }
                }));
        }

        /// <summary>
        /// Returns the step descriptions from the pick list if it has at least as many entries as
        /// the hard-coded table (8). Otherwise it returns the hard-coded descriptions. In both
        /// cases the order is the dictionary's enumeration order.
        /// </summary>
        public static List<string> Get_ListString_Of_Valid_ManufacturingStates()
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;

            List<string> lsTmp = new List<string>();

            bool bUsePickList = false;
            bool bUseHardCoded = false;

            try
            {
                if (DeviceManufacturingStepsFromPickList != null)
                {
                    // A partly loaded pick list, for example one that failed to parse midway,
                    // falls back to the hard-coded table as a whole. The two tables are never
                    // merged.
                    if (DeviceManufacturingStepsFromPickList.Count >= DeviceManufacturingStepsHardCoded.Count)
                    {
                        bUsePickList = true;

                        LogFile.LogInfo(stringFunction, string.Format("Using {0} LastManufacturingSteps loaded from PickList.", DeviceManufacturingStepsFromPickList.Count), true);
                    }
                    else
                    {
                        LogFile.LogInfo(stringFunction, string.Format("LastManufacturingSteps PickList: {0} Steps, should be >= {1} steps.  Verify MfgLastStepList PickList!", DeviceManufacturingStepsFromPickList.Count, DeviceManufacturingStepsHardCoded.Count), true);
                        LogFile.LogInfo(stringFunction, "Using Hard-Coded PickList.", true);
                        bUseHardCoded = true;
                    }
                }
                else
                {
                    LogFile.LogInfo(stringFunction, "LastManufacturingSteps loaded from PickList = null (None Loaded); using Hard-Coded PickList.", true);
                    bUseHardCoded = true;
                }

                if (bUseHardCoded)
                {
                    //Load Hard-Coded                

                    foreach (KeyValuePair<int, string> kvp in DeviceManufacturingStepsHardCoded)
                    {
                        lsTmp.Add(kvp.Value);
                    }
                }
                else if (bUsePickList)
                {
                    //Load from PickList                

                    foreach (KeyValuePair<int, string> kvp in DeviceManufacturingStepsFromPickList)
                    {
                        lsTmp.Add(kvp.Value);
                    }
                }
            }
            catch (Exception Ex)
            {
                string LogMessage = "Error Populating List<string> of Manufacturing States from Hard-Coded List or as Loaded by PickList";

                LogFile.LogError(stringFunction, LogMessage, Ex);
            }

            return lsTmp;
        }

        /// <summary>
        /// Returns the description whose key equals the integer in Value, taken from whichever
        /// table the same count rule selects. It returns "" for a blank, null or non-numeric Value,
        /// or when no key matches. For example, with the hard-coded table, "30" gives "30: Zero
        /// Calibration".
        /// </summary>
        public static string GetDescriptionForLastStepValue(string CallingFunction, string Value)
        {
            string stringFunction = MethodBase.GetCurrentMethod().Name;

            string Description = "";

            bool bUsePickList = false;
            bool bUseHardCoded = false;

            try
            {
                // Whitespace-only input counts as blank. A null Value throws here, is caught and
                // logged, and the method returns "".
                if (Value.Trim().Length == 0)
                {
                    LogFile.LogWarning(stringFunction, "LastManufacturingStep 'Value' cannot be <blank>, cannot continue.");
                    return "";
                }

                if (DeviceManufacturingStepsFromPickList != null)
                {
                    if (DeviceManufacturingStepsFromPickList.Count >= DeviceManufacturingStepsHardCoded.Count)
                    {
                        bUsePickList = true;

                        LogFile.LogInfo(stringFunction, string.Format("Using {0} LastManufacturingSteps loaded from PickList.", DeviceManufacturingStepsFromPickList.Count), true);
                    }
                    else
                    {
                        LogFile.LogInfo(stringFunction, string.Format("LastManufacturingSteps PickList: {0} Steps, should be >= {1} steps.  Verify MfgLastStepList PickList!", DeviceManufacturingStepsFromPickList.Count, DeviceManufacturingStepsHardCoded.Count), true);
                        LogFile.LogInfo(stringFunction, "Using Hard-Coded PickList.", true);
                        bUseHardCoded = true;
                    }
                }
                else
                {
                    LogFile.LogInfo(stringFunction, "LastManufacturingSteps loaded from PickList = null (None Loaded); using Hard-Coded PickList.", true);
                    bUseHardCoded = true;
                }

                // The integer is parsed after the table is chosen, so the table-choice log entries
                // are written even when parsing then throws FormatException.
                int iManuStepIndex = int.Parse(Value);

                // A linear scan by key. The first match ends the search, and a miss leaves
                // Description as "".
                if (bUseHardCoded)
                {
                    //Find in Hard-Coded

                    foreach (KeyValuePair<int, string> kvp in DeviceManufacturingStepsHardCoded)
                    {
                        if (kvp.Key == iManuStepIndex)
                        {
                            Description = kvp.Value;
                            break;
                        }
                    }
                }
                else if (bUsePickList)
                {
                    //Find in PickList                
                    foreach (KeyValuePair<int, string> kvp in DeviceManufacturingStepsFromPickList)
                    {
                        if (kvp.Key == iManuStepIndex)
                        {
                            Description = kvp.Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                string LogMessage = "Error fint descr for Step " + Value + " of Manufacturing States from Hard-Coded List or as Loaded by PickList";

                LogFile.LogError(stringFunction, LogMessage, Ex);
            }

            return Description;
        }
    }
}
