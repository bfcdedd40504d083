/*
 * Holds one attribute's configuration row (type, length, permission, numeric range, pick list, tag
 * sets, access levels, write state and simulation settings) and answers whether a value or an
 * access is allowed. The full constructor copies the row and hands the tag set, access level and
 * write state text to their parsers. It logs their errors as warnings and does not fail. The
 * access level and write state gates test for blank text first, then for an invalid parse, then
 * for a valid one. Every check except IsAttributeDefinedAsWritable catches its own exceptions,
 * logs them and returns false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States;

namespace Diagnostic.Common.Data
{
    public class DataField
    {
        /// <summary>
        /// In this class it is read only to build the description that follows the name in every
        /// parser's context text, through clsConfig.GetDescriptionForIDList.
        /// </summary>
        public clsIDList cIDList;
        /// <summary>
        /// Lowered copy of the name; strNameOriginal keeps the casing and is the one written into
        /// every message.
        /// </summary>
        public string strNameLowercase;
        public string strNameOriginal;
        public AttributeDataType eDataType;
        public int intDataLength;
        /// <summary>
        /// Read by IsAttributeDefinedAsWritable; only READ_WRITE and SERVICE_ONLY can ever yield
        /// true there.
        /// </summary>
        public AttributeFieldPermission ePermission;
        /// <summary>
        /// When decValMin and decValMax are both zero, IsValueBetweenMinAndMax treats the range as
        /// unset and accepts any value.
        /// </summary>
        public decimal decValMin;
        public decimal decValMax;
        public decimal decValInit;
        public bool boolIsInit;
        public bool boolIsStreamable;
        public bool boolIsMPC_ImportExport;
        public bool boolIsMPC_All;
        public bool boolIsFieldChar;
        public bool boolIsElbow;
        public string strFWStart;
        public string strFWEnd;
        public string strNotes;
        /// <summary>
        /// An empty strPickList or a null cPickList switches the pick list check off.
        /// </summary>
        public string strPickList;
        public PickList cPickList;
        /// <summary>
        /// The constructor lowers this text before parsing, and clsTagSets.ProcessTagSet can
        /// replace it by ref while it fills saTagSets.
        /// </summary>
        public string strTagSets;
        public string[] saTagSets;
        public string strAccessLevels;
        /// <summary>
        /// After a valid parse this holds exactly three entries. Entry 0 serves USER, entry 1 TECH,
        /// and entry 2 is shared by ADMIN and FACTORY. Each entry is searched for the letter R or
        /// W.
        /// </summary>
        public string[] saAccessLevels;
        /// <summary>
        /// Raw write state text; cWriteState holds its parsed form, and any SourceErrors there mark
        /// the text as invalid.
        /// </summary>
        public string strWriteState;
        public bool writeMode;
        public string simDefault;
        public SimulationType simType;
        /// <summary>
        /// Being readonly, only a constructor can assign it; the single-name constructor leaves it
        /// null.
        /// </summary>
        public readonly string simRange;
        public clsWriteState cWriteState;

        /// <summary>
        /// Sets only the two name fields, and every other field keeps its default. With null write
        /// state text and no pick list, writes and values are allowed. With null strAccessLevels,
        /// the access level checks throw inside their try blocks, log an error and deny. A null
        /// sName throws at ToLower.
        /// </summary>
        public DataField(string sName)
        {
            strNameLowercase = sName.ToLower();

            strNameOriginal = sName;
        }

        /// <summary>
        /// Copies the row, then parses tag sets, access levels and write state. Parse problems are
        /// only logged, and the object is still built. Bad access level or write state definitions
        /// therefore surface later through the _Invalid checks rather than here. sName and sTagSets
        /// must not be null, as both are lowered.
        /// </summary>
        public DataField(IAccessLevelService accessLevelService, clsIDList _cIDList, AttributeDataType _dataType,
            int _dataLength, AttributeFieldPermission _rwPermission, string sName,
            decimal dMin, decimal dMax, decimal dInit, bool bInit, bool bStream, bool bMPC_ImportExport,
            bool bMPC_All, bool bFieldChar, bool bElbow, string sFStart, string sFEnd, string sPickList,
            PickList cPL, string sTagSets, string sAccessLevels, string sWriteState,
            bool writeMode, string simDefault, SimulationType simType,
            string simRange, string sNotes)
        {
            string functionhdr = "Instantiating DataField";

            // cIDList and strNameOriginal are assigned before the parser calls below, which build
            // their "name,description" context text from both.
            cIDList = _cIDList;

            eDataType = _dataType;

            intDataLength = _dataLength;

            ePermission = _rwPermission;

            strNameLowercase = sName.ToLower();

            strNameOriginal = sName;

            decValMin = dMin;

            decValMax = dMax;

            decValInit = dInit;

            boolIsInit = bInit;

            boolIsStreamable = bStream;

            boolIsMPC_ImportExport = bMPC_ImportExport;

            boolIsMPC_All = bMPC_All;

            boolIsFieldChar = bFieldChar;

            boolIsElbow = bElbow;

            strFWStart = sFStart;

            strFWEnd = sFEnd;

            strPickList = sPickList;

            cPickList = cPL;

            strTagSets = sTagSets.ToLower();

            List<string> validationErrors;

            clsTagSets.ProcessTagSet($"{strNameOriginal},{clsConfig.GetDescriptionForIDList(cIDList)}", ref strTagSets,
                ref saTagSets, functionhdr, out validationErrors);

            // Tag set errors only produce warnings; construction carries on regardless.
            if(validationErrors.Count > 0)
            {
                LogFile.LogWarning(functionhdr, validationErrors.ToArray());
            }

            // Assigned before the call because ProcessAccessLevel reads it and may rewrite it by
            // ref, while filling saAccessLevels. The same validationErrors variable is overwritten
            // by this out parameter.
            strAccessLevels = sAccessLevels;

            accessLevelService.ProcessAccessLevel($"{strNameOriginal},{clsConfig.GetDescriptionForIDList(cIDList)}",
                ref strAccessLevels,
                ref saAccessLevels, functionhdr, out validationErrors);

            if(validationErrors.Count > 0)
            {
                LogFile.LogWarning(functionhdr, validationErrors.ToArray());
            }

            this.writeMode = writeMode;

            this.simDefault = simDefault;

            this.simType = simType;

            this.simRange = simRange;

            // The raw text is kept in strWriteState while clsWriteState parses it. Parse errors
            // stay in SourceErrors, which IsAttributeWriteState_Invalid and _Valid read later.
            strWriteState = sWriteState;

            cWriteState =
                new clsWriteState(functionhdr,
                    $"{strNameOriginal},{clsConfig.GetDescriptionForIDList(cIDList)}",
                    strWriteState);

            if(cWriteState.SourceErrors.Count > 0)
            {
                LogFile.LogWarning(functionhdr, cWriteState.SourceErrors.ToArray());
            }

            strNotes = sNotes;
        }

        /// <summary>
        /// READ_WRITE always allows writing, and SERVICE_ONLY allows it only when boolDoingInit is
        /// false. Every other permission denies. Example: SERVICE_ONLY with boolDoingInit true
        /// gives false.
        /// </summary>
        public bool IsAttributeDefinedAsWritable(bool boolDoingInit)
        {
            bool ableToWrite = false;
            switch(ePermission)
            {
                case AttributeFieldPermission.READ_WRITE:
                    ableToWrite = true;
                    break;
                case AttributeFieldPermission.SERVICE_ONLY:
                    if(!boolDoingInit)
                    {
                        ableToWrite = true;
                    }

                    break;
                default:
                    ableToWrite = false;
                    break;
            }

            return ableToWrite;
        }

        /// <summary>
        /// Decides read or write access for a user level. Blank access levels allow, an invalid
        /// parse denies, and a valid parse is looked up per level. stringResult explains a denial;
        /// when the per-level lookup grants access, it keeps its initial text.
        /// </summary>
        public bool IsAttributeReadableWritableForAccessLevel(UserInterfaceAccessLevel eAccessLevel,
            bool boolReadNotWrite, out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing Value";
            // The single letter searched for in the level's entry: R for reads, W for writes.
            // Example: an entry "RW" passes both, "R" passes only reads.
            string sRWParam = "W";
            if(boolReadNotWrite)
                sRWParam = "R";

            string sRW = "Write()";
            if(boolReadNotWrite)
                sRW = "Read()";

            try
            {
                // Blank must be tested first. The Invalid and Valid helpers both return false on
                // blank text, so blank would otherwise fall to the fallback warnings below.
                if(IsAttributeAccessLevel_Blank(out string sBlankResult))
                {
                    stringResult = sRW + " allowed, AccessLevels not set: " + sBlankResult;
                    result = true;
                }
                else
                {
                    if(IsAttributeAccessLevel_Invalid(out string sInvalidResult))
                    {
                        stringResult = sRW + " allowed, AccessLevels definition error, DO NOT ALLOW: " + sInvalidResult;
                        return false;
                    }

                    if(IsAttributeAccessLevel_Valid(out string sValidResult))
                    {
                        // The Valid check above guarantees three entries, so these indexes exist.
                        // Any level value not listed falls through to the denial message.
                        switch(eAccessLevel)
                        {
                            case UserInterfaceAccessLevel.USER:
                                // string.Contains is an ordinal, case-sensitive test, so a
                                // lowercase "r" or "w" grants nothing.
                                if(saAccessLevels[0].Contains(sRWParam))
                                    return true;
                                break;
                            case UserInterfaceAccessLevel.TECH:
                                if(saAccessLevels[1].Contains(sRWParam))
                                    return true;
                                break;
                            case UserInterfaceAccessLevel.ADMIN:
                            case UserInterfaceAccessLevel.FACTORY:
                                if(saAccessLevels[2].Contains(sRWParam))
                                    return true;
                                break;
                        }

                        stringResult = "\n\nAccessLevel '" + eAccessLevel + "' does not allow " + sRW + " for " +
                                       strNameOriginal + "\n\n";
                        return false;
                    }

                    // Reached only when both helpers returned false after throwing and logging.
                    // For example, a null strAccessLevels throws at Trim in each of them.
                    LogFile.LogWarning(functionhdr, "Program should never get here, contact tech support");
                    LogFile.LogWarning(functionhdr, $"eAccessLevel: {eAccessLevel}");
                    LogFile.LogWarning(functionhdr, $"boolReadNotWrite: {boolReadNotWrite}");
                    LogFile.LogWarning(functionhdr, "sBlankResult: " + sBlankResult);
                    LogFile.LogWarning(functionhdr, "sInvalidResult: " + sInvalidResult);
                    LogFile.LogWarning(functionhdr, "sValidResult: " + sValidResult);

                    return false;
                }
            }
            catch(Exception ex)
            {
                // Exceptions here, such as a null entry in saAccessLevels, are logged, and the
                // method returns false.
                string sEvent = "Determining if " + sRW + " allowed for AcessLevel: " + eAccessLevel + " for " +
                                strNameOriginal;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Reads are never restricted by write state. Writes are tested against
        /// CurrentWriteState.
        /// </summary>
        public bool IsAttributeWritableForManufacturingState(bool ReadingNotWriting,
            ManufacturingSteps CurrentWriteState,
            out string WriteStateResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            WriteStateResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired +
                               " Spreadsheet String for Invalid Configuration";

            try
            {
                if(ReadingNotWriting)
                {
                    WriteStateResult = "Read() allowed, " + Constant.WriteaStateColumnHeadingTextRequired +
                                       " does not protect Reads";
                    result = true;
                }
                else
                {
                    // Blank also covers null text, and it must come before Invalid and Valid,
                    // which call Trim on strWriteState and would throw on null.
                    if(IsAttributeWriteState_Blank(out string sBlankResult))
                    {
                        WriteStateResult = "Write() allowed, " + Constant.WriteaStateColumnHeadingTextRequired +
                                           " not set: " + sBlankResult;
                        result = true;
                    }
                    else
                    {
                        if(IsAttributeWriteState_Invalid(out string sInvalidResult))
                        {
                            WriteStateResult = "Write() NOT allowed, " + Constant.WriteaStateColumnHeadingTextRequired +
                                               " definition error, DO NOT ALLOW: " + sInvalidResult;
                            return false;
                        }

                        // IsAttributeWriteState_Valid also returns true on blank text, but blank
                        // never gets this far because the branch above returns first.
                        if(IsAttributeWriteState_Valid(out string sValidResult))
                        {
                            // The parsed write state decides whether CurrentWriteState permits
                            // writing; that rule lives in clsWriteState.
                            if(cWriteState.IsStateWriteable(functionhdr,
                                   CurrentWriteState))
                            {
                                return true;
                            }

                            WriteStateResult =
                                $"{Constant.WriteaStateColumnHeadingTextRequired} '{strWriteState}' is not allowed for  does not allow Writing in State '{CurrentWriteState}' for {strNameOriginal}";

                            return false;
                        }

                        // Reached only if both helpers threw and logged, since for non-blank text
                        // Invalid and Valid otherwise always give opposite answers.
                        LogFile.LogWarning(functionhdr, "Program should never get here, contact tech support");
                        LogFile.LogWarning(functionhdr,
                            Constant.WriteaStateColumnHeadingTextRequired + " '" + strWriteState + "'");
                        LogFile.LogWarning(functionhdr, "sBlankResult: " + sBlankResult);
                        LogFile.LogWarning(functionhdr, "sInvalidResult: " + sInvalidResult);
                        LogFile.LogWarning(functionhdr, "sValidResult: " + sValidResult);
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " " +
                                Constant.WriteaStateColumnHeadingTextRequired +
                                " is Invalid: " + strWriteState;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Blank text counts as not invalid. Non-blank text is invalid when parsing left
        /// saAccessLevels null or with other than three entries. Example: two entries give an upper
        /// bound of 1 and are invalid. A null strAccessLevels throws at Trim, is logged, and
        /// returns false.
        /// </summary>
        public bool IsAttributeAccessLevel_Invalid(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for Invalid Configuration";

            try
            {
                if(strAccessLevels.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + ": AccessLevels is <blank>";
                    return false;
                }

                if(saAccessLevels == null)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strAccessLevels +
                                   "', and saAccessLevels[] is not set: Invalid Setup";
                    return true;
                }

                if(saAccessLevels.GetUpperBound(0) != 2)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strAccessLevels +
                                   "', and saAccessLevels[].UpperBound is not 2: Invalid Setup";
                    return true;
                }

                stringResult = strNameOriginal + ": AccessLevels are valid";
                return false;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " AcessLevel is Invalid: " + strAccessLevels;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Blank text is not invalid; non-blank text is invalid when cWriteState is missing or
        /// recorded any SourceErrors. Null text throws at Trim, is logged, and returns false.
        /// </summary>
        public bool IsAttributeWriteState_Invalid(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired +
                           " Spreadsheet String for Invalid Configuration";

            try
            {
                if(strWriteState.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired +
                                   " is <blank>";
                    return false;
                }

                if(cWriteState == null)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strWriteState +
                                   "', and WriteState object is not set: Invalid Setup";
                    return true;
                }

                if(cWriteState.SourceErrors.Count > 0)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strWriteState +
                                   "', and there were errors parsing the string: Invalid Setup";
                    return true;
                }

                stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is valid";
                return false;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " " +
                                Constant.WriteaStateColumnHeadingTextRequired +
                                " is Invalid: " + strWriteState;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// For non-blank text this is the inverse of IsAttributeAccessLevel_Invalid. Blank also
        /// returns false here, so blank is neither valid nor invalid, and callers must test blank
        /// first.
        /// </summary>
        public bool IsAttributeAccessLevel_Valid(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for Invalid Configuration";

            try
            {
                if(strAccessLevels.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + ": AccessLevels is <blank>";
                    return false;
                }

                if(saAccessLevels == null)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strAccessLevels +
                                   "', and saAccessLevels[] is not set: Invalid Setup";
                    return false;
                }

                if(saAccessLevels.GetUpperBound(0) != 2)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strAccessLevels +
                                   "', and saAccessLevels[].UpperBound is not 2: Invalid Setup";
                    return false;
                }

                stringResult = strNameOriginal + ": AccessLevels are valid";
                return true;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " AcessLevel is Invalid: " + strAccessLevels;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Unlike the access level version, blank counts as valid here; for non-blank text the
        /// answer is the inverse of IsAttributeWriteState_Invalid.
        /// </summary>
        public bool IsAttributeWriteState_Valid(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired +
                           " Spreadsheet String for Invalid Configuration";

            try
            {
                if(strWriteState.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired +
                                   " is <blank>";
                    return true;
                }

                if(cWriteState == null)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strWriteState +
                                   "', and WriteState object is not set: Invalid Setup";
                    return false;
                }

                if(cWriteState.SourceErrors.Count > 0)
                {
                    stringResult = strNameOriginal + ": string is non-blank: '" + strWriteState +
                                   "', and there were errors parsing the string: Invalid Setup";
                    return false;
                }

                stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is valid";
                return true;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " " +
                                Constant.WriteaStateColumnHeadingTextRequired +
                                " is Invalid: " + strWriteState;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Only empty or whitespace text counts as blank. A null strAccessLevels throws at Trim,
        /// and the catch logs it and returns false, so null is not reported as blank.
        /// </summary>
        public bool IsAttributeAccessLevel_Blank(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing AccessLevel Spreadsheet String for <blank>";

            try
            {
                if(strAccessLevels.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + " AccessLevels is <blank>";
                    return true;
                }

                stringResult = strNameOriginal + " AccessLevels is: " + strAccessLevels;

                return false;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " AcessLevel is <blank>: " + strAccessLevels;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Both null and whitespace-only text count as blank, which is why a field built with the
        /// single-name constructor allows writes in IsAttributeWritableForManufacturingState.
        /// </summary>
        public bool IsAttributeWriteState_Blank(out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing " + Constant.WriteaStateColumnHeadingTextRequired +
                           " Spreadsheet String for <blank>";

            try
            {
                if(strWriteState == null)
                {
                    stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired +
                                   " is <blank>";
                    return true;
                }

                if(strWriteState.Trim().Length == 0)
                {
                    stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired +
                                   " is <blank>";
                    return true;
                }

                stringResult = strNameOriginal + ": " + Constant.WriteaStateColumnHeadingTextRequired + " is " +
                               strWriteState;

                return false;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if " + strNameOriginal + " " +
                                Constant.WriteaStateColumnHeadingTextRequired +
                                " is <blank>: " + strWriteState;
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// An unset pick list (null cPickList or empty strPickList) allows any value. Otherwise the
        /// value must match one of cPickList.Values through clsConfig.StringEqualToAnyString. The
        /// null test comes first so strPickList.Length is read only once a pick list exists. A null
        /// strPickList with a pick list set throws, is logged and returns false.
        /// </summary>
        public bool IsAttributePickListValueValid(string stringValue, out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;
            stringResult = "Error Testing Value";
            try
            {
                if(cPickList == null || strPickList.Length == 0)
                {
                    stringResult = "Value allowed, PickList not set";
                    result = true;
                    return result;
                }

                if(clsConfig.StringEqualToAnyString(stringValue, cPickList.Values.ToArray()))
                {
                    return true;
                }

                // The failure text lists every allowed value, for example "Tested 3 Value(s):
                // A,B,C".
                stringResult = "Value of '" + stringValue + "' is not valid, Tested " +
                               cPickList.Values.Count + " Value(s): " + string.Join(",",
                                   cPickList.Values.ToArray());
                return false;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining if Field PickList.Value is Valid";
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }

        /// <summary>
        /// Both limits at zero mean no range is set, so a 0..0 range performs no check. Otherwise
        /// the converted value must lie within the inclusive range. Example: Min 0, Max 100 accepts
        /// "100" and rejects "100.5". Min -5, Max 0 still checks, since only both being zero
        /// disables it.
        /// </summary>
        public bool IsValueBetweenMinAndMax(string stringValue, out string stringResult)
        {
            string functionhdr = MethodBase.GetCurrentMethod().Name;

            bool result = false;

            stringResult = "Error Testing Value";

            try
            {
                if(decValMin == 0 && decValMax == 0)
                {
                    stringResult = "Value allowed, Min/max are not set: Value=" + stringValue;
                    result = true;
                    return result;
                }

                // How non-numeric text converts is decided by ReturnValidDecimal; if it throws,
                // the catch logs and returns false.
                decimal decValueToValidate = clsConfig.ReturnValidDecimal(stringValue);

                if(decValueToValidate >= decValMin && decValueToValidate <= decValMax)
                {
                    stringResult = "Value is in range: Min <= Value <= Max ... " + decValMin + "<=" + stringValue + "<=" +
                                   decValMax;
                    result = true;
                    return result;
                }

                stringResult = "Value is out of range: Value: " + stringValue + ",  Min: " + decValMin +
                               ", Max:  " + decValMax;
                return result;
            }
            catch(Exception ex)
            {
                string sEvent = "Determining Field Min/Max";
                LogFile.LogError(functionhdr, sEvent, ex);
            }

            return result;
        }
    }
}
