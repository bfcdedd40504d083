using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Diagnostic.Common.Constants;
using Diagnostic.Common.States;
using Diagnostic.Common.ViewModel;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Summary description for clsDataField.
    /// </summary>
    public class clsDataField
    {
        public string strNameOriginal { get; set; }
        public clsIDList cIDList;
        public string strNameLowercase;
        public AttributeDataType eDataType;
        public int intDataLength;
        public AttributeFieldPermission ePermission;

        // Range
        public decimal decValMin, decValMax, decValInit;
        public bool boolIsInit;
        public bool boolIsStreamable, boolIsMPC_ImportExport, boolIsMPC_All, boolIsFieldChar, boolIsElbow; // MPC = Manufacturing, Protector, Control
        public string strFWStart, strFWEnd;
        public string strNotes; // Notes for this field

        // PickList
        public string strPickList;
        public clsPickList cPickList;

        // TagSets
        public string strTagSets;
        public string[] saTagSets;

        // User Interface Access Levels
        public string strAccessLevels;
        public string[] saAccessLevels; // User, Tech, Admin

        // Write States
        public string strWriteState;
        public bool writeMode;
        public string simDefault;
        public SimulationType simType;
        public readonly string simRange;

        public clsWriteState cWriteState;

        public clsDataField(string sName)
        {
            strNameLowercase = sName.ToLower();
            strNameOriginal = sName;
        }

        public clsDataField(IAccessLevelService accessLevelService, clsIDList _cIDList, AttributeDataType _dataType, int _dataLength, AttributeFieldPermission _rwPermission, // Type and Permissions
                            string sName, decimal dMin, decimal dMax, decimal dInit, bool bInit, bool bStream, bool bMPC_ImportExport, bool bMPC_All, bool bFieldChar, bool bElbow, string sFStart, string sFEnd, string sPickList, clsPickList cPL, // Pick List
                            string sTagSets, string sAccessLevels, string sWriteState, bool writeMode, string simDefault, SimulationType simType, string simRange, string sNotes) // Notes for the field in the spreadsheet
        {
            var sSource = "Instantiating " + nameof(clsDataField);

            this.cIDList = _cIDList;
            this.eDataType = _dataType;
            this.intDataLength = _dataLength;
            this.ePermission = _rwPermission;
            this.strNameLowercase = sName.ToLower();
            this.strNameOriginal = sName;
            this.decValMin = dMin;
            this.decValMax = dMax;
            this.decValInit = dInit;
            this.boolIsInit = bInit;
            this.boolIsStreamable = bStream;
            this.boolIsMPC_ImportExport = bMPC_ImportExport;
            this.boolIsMPC_All = bMPC_All;
            this.boolIsFieldChar = bFieldChar;
            this.boolIsElbow = bElbow;
            this.strFWStart = sFStart;
            this.strFWEnd = sFEnd;
            this.strPickList = sPickList;

            this.cPickList = cPL;

            this.strTagSets = sTagSets.ToLower();
            this.saTagSets = null;
            List<string> lsFailures;
            clsTagSets.ProcessTagSet(this.strNameOriginal + "," + clsConfig.GetDescriptionForIDList(this.cIDList),
                                      ref this.strTagSets, ref this.saTagSets, sSource, out lsFailures);
            if (lsFailures.Count > 0)
            {
                LogFile.LogWarning(sSource, lsFailures.ToArray());
            }

            this.strAccessLevels = sAccessLevels;
            this.saAccessLevels = null; // this field will hold space delimited strings for User Tech Admin, eg "-- -- R-"  = Read at Admin
            accessLevelService.ProcessAccessLevel(this.strNameOriginal + "," + clsConfig.GetDescriptionForIDList(this.cIDList),
                                      ref this.strAccessLevels, ref this.saAccessLevels, sSource, out lsFailures);
            if (lsFailures.Count > 0)
            {
                LogFile.LogWarning(sSource, lsFailures.ToArray());
            }

            this.writeMode = writeMode;
            this.simDefault = simDefault;
            this.simType = simType;
            this.simRange = simRange;
            this.strWriteState = sWriteState;
            this.cWriteState = new clsWriteState(sSource, this.strNameOriginal + "," + clsConfig.GetDescriptionForIDList(this.cIDList), this.strWriteState);
            if (this.cWriteState.SourceErrors.Count > 0)
            {
                LogFile.LogWarning(sSource, this.cWriteState.SourceErrors.ToArray());
            }

            this.strNotes = sNotes;
        }


        /// <summary>
        /// Is the attribute field defined as writable?
        /// </summary>
        /// <param name="boolDoingInit">True if doing a POR Initialization</param>
        /// <returns>bool</returns>
        public bool IsAttributeDefinedAsWritable(bool boolDoingInit)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            switch (this.ePermission)
            {
                case AttributeFieldPermission.READ_WRITE:
                    boolResult = true;
                    break;
                case AttributeFieldPermission.SERVICE_ONLY:
                    boolResult = !boolDoingInit;
                    break;
            }

            return boolResult;
        }

        /// <summary>
        /// Determine if the Read()/Write() is allowed for a given User Interface Access Level
        /// </summary>
        /// <param name="eAccessLevel">Current User Interface Access Level</param>
        /// <param name="boolReadNotWrite">True if Read is the request, false is write is the request</param>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributeReadableWritableForAccessLevel(UserInterfaceAccessLevel eAccessLevel, bool boolReadNotWrite, out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing Value";

            string sReadWriteCode = (boolReadNotWrite ? "R" : "W");
            string sReadWriteString = (boolReadNotWrite ? "Read()" : "Write()");

            try
            {
                string sBlankResult;
                if (this.IsAttributeAccessLevel_Blank(out sBlankResult))
                {
                    stringResult = sReadWriteString + " allowed, AccessLevels not set: " + sBlankResult;
                    boolResult = true;
                }
                else
                {
                    string sInvalidResult;
                    if (this.IsAttributeAccessLevel_Invalid(out sInvalidResult))
                    {
                        stringResult = sReadWriteString + " allowed, AccessLevels definition error, DO NOT ALLOW: " + sInvalidResult;
                        boolResult = false;
                    }
                    else
                    {
                        string sValidResult;
                        if (this.IsAttributeAccessLevel_Valid(out sValidResult))
                        {
                            // Run through the decision tree to see if the requested read/write is valid
                            switch (eAccessLevel)
                            {
                                case UserInterfaceAccessLevel.USER:
                                    if (this.saAccessLevels[0].Contains(sReadWriteCode))
                                    {
                                        boolResult = true;
                                    }
                                    else
                                    {
                                        stringResult = "AccessLevel '" + eAccessLevel.ToString() + "' does not allow " + sReadWriteString + " for " + this.strNameOriginal;
                                        boolResult = false;
                                    }
                                    break;

                                case UserInterfaceAccessLevel.TECH:
                                    if (this.saAccessLevels[1].Contains(sReadWriteCode))
                                    {
                                        boolResult = true;
                                    }
                                    else
                                    {
                                        stringResult = "AccessLevel '" + eAccessLevel.ToString() + "' does not allow " + sReadWriteString + " for " + this.strNameOriginal;
                                        boolResult = false;
                                    }
                                    break;

                                case UserInterfaceAccessLevel.ADMIN:
                                case UserInterfaceAccessLevel.FACTORY:
                                    if (this.saAccessLevels[2].Contains(sReadWriteCode))
                                    {
                                        boolResult = true;
                                    }
                                    else
                                    {
                                        stringResult = "AccessLevel '" + eAccessLevel.ToString() + "' does not allow " + sReadWriteString + " for " + this.strNameOriginal;
                                        boolResult = false;
                                    }
                                    break;

                                default:
                                    stringResult = "AccessLevel '" + eAccessLevel.ToString() + "' does not allow " + sReadWriteString + " for " + this.strNameOriginal;
                                    boolResult = false;
                                    break;
                            }
                        }
                        else   // Should never get here
                        {
                            LogFile.LogWarning(sSource, "Program should never get here, contact tech support");
                            LogFile.LogWarning(sSource, "eAccessLevel: " + String.Format("{0}", eAccessLevel));
                            LogFile.LogWarning(sSource, "boolReadNotWrite: " + String.Format("{0}", boolReadNotWrite));
                            LogFile.LogWarning(sSource, "sBlankResult: " + sBlankResult);
                            LogFile.LogWarning(sSource, "sInvalidResult: " + sInvalidResult);
                            LogFile.LogWarning(sSource, "sValidResult: " + sValidResult);
                            boolResult = false;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + sReadWriteString + " allowed for AcessLevel: " + eAccessLevel.ToString() + " for " + this.strNameOriginal;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }

        /// <summary>
        /// Determine if Writing with the attribute field is allowed when transitioning to a given Manufacturing State
        /// </summary>
        /// <param name="ReadingNotWriting">True if we are reading, false if it is a write request</param>
        /// <param name="CurrentWriteState">Current allowable Manufacturing State for attribute field access</param>
        /// <param name="WriteStateResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributeWritableForManufacturingState(bool ReadingNotWriting, ManufacturingSteps CurrentWriteState, out string WriteStateResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            WriteStateResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired + " Spreadsheet String for Invalid Configuration";

            try
            {
                if (ReadingNotWriting)
                {
                    WriteStateResult = "Read() allowed, " + Constant.WriteaStateColumnHeadingTextRequired + " does not protect Reads";
                    boolResult = true;
                }
                else
                {
                    string sBlankResult;
                    if (this.IsAttributeWriteState_Blank(out sBlankResult))
                    {
                        WriteStateResult = "Write() allowed, " + Constant.WriteaStateColumnHeadingTextRequired + " not set: " + sBlankResult;
                        boolResult = true;
                    }
                    else
                    {
                        string sInvalidResult;
                        if (this.IsAttributeWriteState_Invalid(out sInvalidResult))
                        {
                            WriteStateResult = "Write() NOT allowed, " + Constant.WriteaStateColumnHeadingTextRequired + " definition error, DO NOT ALLOW: " + sInvalidResult;
                            boolResult = false;
                        }
                        else
                        {
                            string sValidResult;
                            if (this.IsAttributeWriteState_Valid(out sValidResult))
                            {
                                if (this.cWriteState.IsStateWriteable(sSource, ManufacturingStep.DeviceManufacturingStepComplete))
                                {
                                    boolResult = true;
                                }
                                else
                                {
                                    WriteStateResult = String.Format("{0} '{1}' is not allowed for  does not allow Writing in State '{2}' for {3}", Constant.WriteaStateColumnHeadingTextRequired, this.strWriteState, ManufacturingStep.DeviceManufacturingStepComplete, this.strNameOriginal);
                                    boolResult = false;
                                }
                            }
                            else   // Should never get here
                            {
                                LogFile.LogWarning(sSource, "Program should never get here, contact tech support");
                                LogFile.LogWarning(sSource, Constant.WriteaStateColumnHeadingTextRequired + " '" + this.strWriteState + "'");
                                LogFile.LogWarning(sSource, "sBlankResult: " + sBlankResult);
                                LogFile.LogWarning(sSource, "sInvalidResult: " + sInvalidResult);
                                LogFile.LogWarning(sSource, "sValidResult: " + sValidResult);
                                boolResult = false;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " " + Constant.WriteaStateColumnHeadingTextRequired + " is Invalid: " + this.strWriteState;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }







        /// <summary>
        /// Verifies the AccessLevels string from the spreadsheet has a valid format
        /// </summary>
        /// <param name="stringResult"></param>
        /// <returns>bool</returns>
        public bool IsAttributeAccessLevel_Invalid(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for Invalid Configuration";

            try
            {
                if (this.strAccessLevels.Trim().Length == 0)
                {
                    stringResult = this.strNameOriginal + ": AccessLevels is <blank>";
                    return false;               // A blank string is not an error, this is a valid blank representation
                }
                else if (this.saAccessLevels == null)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strAccessLevels + "', and saAccessLevels[] is not set: Invalid Setup";
                    return true;                // A set string must result in a non-blank array
                }
                else if (this.saAccessLevels.GetUpperBound(0) != 2)  // User, Tech, or Admin
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strAccessLevels + "', and saAccessLevels[].UpperBound is not 2: Invalid Setup";
                    return true;                // A set string must result in an array of 3 elements
                }
                else
                {
                    stringResult = this.strNameOriginal + ": AccessLevels are valid";
                    return false;                // String is not empty and array is set
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " AcessLevel is Invalid: " + this.strAccessLevels;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }

        /// <summary>
        /// Determine if the WriteaState spreadsheet string is valid
        /// </summary>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributeWriteState_Invalid(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired + " Spreadsheet String for Invalid Configuration";

            try
            {
                if (this.strWriteState.Trim().Length == 0)
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is <blank>";
                    return false;               // A blank string is not an error, this is a valid blank representation
                }
                else if (this.cWriteState == null)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strWriteState + "', and WriteState object is not set: Invalid Setup";
                    return true;                // A set string must result in a non-blank array
                }
                else if (this.cWriteState.SourceErrors.Count > 0)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strWriteState + "', and there were errors parsing the string: Invalid Setup";
                    return true;                // A set string must parse cleanly
                }
                else
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is valid";
                    return false;                // String is not empty and array is set
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " " + Constant.WriteaStateColumnHeadingTextRequired + " is Invalid: " + this.strWriteState;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }


        /// <summary>
        /// Verifies the AccessLevels string from the spreadsheet has a valid format
        /// </summary>
        /// <param name="stringResult"></param>
        /// <returns>bool</returns>
        public bool IsAttributeAccessLevel_Valid(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for Invalid Configuration";

            try
            {
                if (this.strAccessLevels.Trim().Length == 0)
                {
                    stringResult = this.strNameOriginal + ": AccessLevels is <blank>";
                    return false;               // A blank string is not an error, this is a valid blank representation
                }
                else if (this.saAccessLevels == null)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strAccessLevels + "', and saAccessLevels[] is not set: Invalid Setup";
                    return false;                // A set string must result in a non-blank array
                }
                else if (this.saAccessLevels.GetUpperBound(0) != 2)  // User, Tech, or Admin
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strAccessLevels + "', and saAccessLevels[].UpperBound is not 2: Invalid Setup";
                    return false;                // A set string must result in an array of 3 elements
                }
                else
                {
                    stringResult = this.strNameOriginal + ": AccessLevels are valid";
                    return true;                // String is not empty and array is set
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " AcessLevel is Invalid: " + this.strAccessLevels;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }

        /// <summary>
        /// Determine if the WriteaState spreadsheet string is valid
        /// </summary>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributeWriteState_Valid(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired + " Spreadsheet String for Invalid Configuration";

            try
            {
                if (this.strWriteState.Trim().Length == 0)
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is <blank>";
                    return true;               // A blank string is not an error, this is a valid blank representation
                }
                else if (this.cWriteState == null)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strWriteState + "', and WriteState object is not set: Invalid Setup";
                    return false;                // A set string must result in a non-blank array
                }
                else if (this.cWriteState.SourceErrors.Count > 0)
                {
                    stringResult = this.strNameOriginal + ": string is non-blank: '" + this.strWriteState + "', and there were errors parsing the string: Invalid Setup";
                    return false;                // A set string must parse cleanly
                }
                else
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is valid";
                    return true;                // String is not empty and array is set
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " " + Constant.WriteaStateColumnHeadingTextRequired + " is Invalid: " + this.strWriteState;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }


        /// <summary>
        /// Determine if the AccessLevels string from the spreadsheet is populated
        /// </summary>
        /// <param name="stringResult"></param>
        /// <returns>bool</returns>
        public bool IsAttributeAccessLevel_Blank(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for <blank>";

            try
            {
                if (this.strAccessLevels.Trim().Length == 0)
                {
                    stringResult = this.strNameOriginal + " AccessLevels is <blank>";
                    return true;               // A blank string is not an error, this is a valid blank representation
                }
                else
                {
                    stringResult = this.strNameOriginal + " AccessLevels is: " + this.strAccessLevels;
                    return false;                // String is not empty and array is set
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " AcessLevel is <blank>: " + this.strAccessLevels;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }

        /// <summary>
        /// Determine if the WriteaState spreadsheet string is <blank>
        /// </summary>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributeWriteState_Blank(out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired + " Spreadsheet String for <blank>";

            try
            {
                if ((this.strWriteState == null) || (this.strWriteState.Trim().Length == 0))
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is <blank>";
                    return true;               // A blank string is not an error, this is a valid blank representation
                }
                else
                {
                    stringResult = this.strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is " + this.strWriteState;
                    return false;                // String is not empty 
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if " + this.strNameOriginal + " " + Constant.WriteaStateColumnHeadingTextRequired + " is <blank>: " + this.strWriteState;
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }


        /// <summary>
        /// Is the value for the attribute valid for the PickList?
        /// </summary>
        /// <param name="stringValue">Value to test</param>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsAttributePickListValueValid(string stringValue, out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing Value";

            try
            {
                if ((this.cPickList == null) || (this.strPickList.Length == 0)) // This would normally be tested before PickList is validated, so valid return result
                {
                    stringResult = "Value allowed, PickList not set";
                    boolResult = true;
                }
                else if (clsConfig.StringEqualToAnyString(stringValue, this.cPickList.Values.ToArray()))
                {
                    return true;
                }
                else
                {
                    stringResult = "Value of '" + stringValue + "' is not valid, Tested " + this.cPickList.Values.Count.ToString() + " Value(s): " + String.Join(",", this.cPickList.Values.ToArray());
                    return false;
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining if Field PickList.Value is Valid";
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }


        /// <summary>
        /// Is the value for the attribute valid for the min and max for the field?
        /// </summary>
        /// <param name="stringValue">Value to test</param>
        /// <param name="stringResult">Text for detailed function result</param>
        /// <returns>bool</returns>
        public bool IsValueBetweenMinAndMax(string stringValue, out string stringResult)
        {
            string sSource = MethodBase.GetCurrentMethod().Name;

            bool boolResult = false;
            stringResult = "Error Testing Value";

            try
            {
                if ((this.decValMin == 0M) && (this.decValMax == 0M)) // This would normally be tested before Min/Max is validated, so valid return result
                {
                    stringResult = "Value allowed, Min/max are not set: Value=" + stringValue;
                    boolResult = true;
                }
                else
                {
                    decimal dTest = clsConfig.ReturnValidDecimal(stringValue);
                    if ((dTest >= this.decValMin) &&
                        (dTest <= this.decValMax))
                    {
                        stringResult = "Value is in range: Min <= Value <= Max ... " + this.decValMin.ToString() + "<=" + stringValue + "<=" + this.decValMax.ToString();
                        boolResult = true;
                    }
                    else
                    {
                        stringResult = "Value is out of range: Value: " + stringValue + ",  Min: " + this.decValMin.ToString() + ", Max:  " + this.decValMax.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                string sMsg = "Determining Field Min/Max";
                LogFile.LogError(sSource, sMsg, x);
            }

            return boolResult;
        }
    }
}
