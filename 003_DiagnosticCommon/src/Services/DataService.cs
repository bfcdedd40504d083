using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Diagnostic.Common.Services
{
    /// <summary>
    /// Holds the attribute databases and reads and writes attributes by name through the current
    /// device link. Every read and write is checked against the attribute's access levels for the
    /// current user, and every write also against its write permission and manufacturing write
    /// state, before anything is sent.
    /// </summary>
    public class DataService : IDataService, ILoader, ICSVAttributeProvider, IDataFieldProvider
    {
        #region Private Variables

        private readonly IUserMessageService userMessageService;
        private readonly IAccessLevelService accessLevelService;
        private readonly ICryptoService cryptoService;

        private IDeviceCommunication communication;

        /// <summary>
        /// The attribute database file last loaded; the basic database is read from it.
        /// </summary>
        private string databasePath = "";

        #endregion

        #region Constructor

        public DataService(IUserMessageService userMessageService, IAccessLevelService accessLevelService, ICryptoService cryptoService)
        {
            this.userMessageService = userMessageService;
            this.accessLevelService = accessLevelService;
            this.cryptoService = cryptoService;
        }

        #endregion

        #region IDataService

        public EventHandler DataReady { get; set; }

        public clsCSVDatabase Database { get; private set; }

        public HelpDatabase HelpDatabase { get; private set; }

        public clsCSVDatabase BasicsDatabase { get; private set; }

        public bool IsConnected => communication != null && communication.IsConnected;

        public Action RedirectAction { get; set; }

        /// <summary>
        /// Loads the basic database, used to read the device's identity before its firmware
        /// version is known, from the attribute database file last loaded.
        /// </summary>
        public Task LoadBasicDatabase(string firmwareVersion)
        {
            return Task.Run(() =>
            {
                string sFn = MethodBase.GetCurrentMethod().Name;
                if (string.IsNullOrEmpty(databasePath))
                {
                    LogFile.LogWarning(sFn, "No attribute database loaded yet, the basic database is not loaded.");
                    return;
                }

                BasicsDatabase = LoadDatabase(databasePath, firmwareVersion);
            });
        }

        public void SetCurrentConnection(IDeviceCommunication communication)
        {
            this.communication = communication;
        }

        public bool ReadAttribute(string attribute, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult)
        {
            return ReadAttribute(new DataField(attribute ?? ""), out cDataContainer, out mtResult);
        }

        /// <summary>
        /// The field is looked up by name in the loaded database, so a DataField that carries only
        /// the name is enough.
        /// </summary>
        public bool ReadAttribute(DataField cLocalDataField, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            cDataContainer = null;
            mtResult = ProtocolMsgType.ERROR;

            if (!ResolveField(cLocalDataField, out DataField field))
            {
                return false;
            }

            if (!field.IsAttributeReadableWritableForAccessLevel(accessLevelService.CurrentAccess, true, out string accessResult))
            {
                LogFile.LogWarning(sFn, accessResult);
                return false;
            }

            if (!IsConnected)
            {
                LogFile.LogWarning(sFn, "Not connected, cannot read '" + field.strNameOriginal + "'");
                return false;
            }

            return communication.ReadWriteAttribute(false, accessLevelService.CurrentAccess, field, true, null, out cDataContainer, out mtResult);
        }

        public bool WriteAttribute(DataField dataField, string value, bool writeOnly, out ProtocolMsgType mtLocal)
        {
            mtLocal = ProtocolMsgType.ERROR;
            if (!ResolveField(dataField, out DataField field))
            {
                return false;
            }

            if (!field.IsValueBetweenMinAndMax(value, out string check))
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, check);
                return false;
            }

            if (!ValueToBytes(field, value, out byte[] bytes))
            {
                return false;
            }

            return Write(field, bytes, writeOnly, out mtLocal);
        }

        public bool WriteAttribute(DataField dataField, byte[] baValue, bool boolWriteOnly, out ProtocolMsgType mtLocal)
        {
            mtLocal = ProtocolMsgType.ERROR;
            if (!ResolveField(dataField, out DataField field))
            {
                return false;
            }

            return Write(field, baValue ?? new byte[0], boolWriteOnly, out mtLocal);
        }

        /// <summary>
        /// Writes baVal when it holds bytes, otherwise the value converted to the attribute's data
        /// type.
        /// </summary>
        public ProtocolMsgType WriteAttribute(DataField dataField, string value, byte[] baVal, bool boolWriteOnly = false)
        {
            ProtocolMsgType mtLocal;
            if (baVal != null && baVal.Length > 0)
            {
                WriteAttribute(dataField, baVal, boolWriteOnly, out mtLocal);
            }
            else
            {
                WriteAttribute(dataField, value, boolWriteOnly, out mtLocal);
            }

            return mtLocal;
        }

        /// <summary>
        /// Reads every field characterization attribute of the loaded database from the device and
        /// puts the values into DeviceFiledCharSource.
        /// </summary>
        public void ReadFieldCharacterizationAttributes()
        {
            var items = new List<clsFieldChar_V2>();
            if (Database != null && Database.IsLoaded)
            {
                foreach (string name in Database.GetListOfFieldCharAttributes())
                {
                    if (ReadAttribute(name, out clsDataContainer value, out ProtocolMsgType _))
                    {
                        items.Add(new clsFieldChar_V2(name, value.PrintString()));
                    }
                }
            }

            DeviceFiledCharSource.Edit(list =>
            {
                list.Clear();
                list.AddRange(items);
            });
        }

        /// <summary>
        /// Reads the attribute and stores the caption of its pick-list value under key in target.
        /// </summary>
        public bool SetCaptionForPickListAttribute(string sAttribute, IKeyValues target, string key, PickListLabelCaptionFormat eFormat)
        {
            if (!ReadAttribute(sAttribute, out clsDataContainer value, out ProtocolMsgType _))
            {
                return false;
            }

            if (!GetPickListFullDescriptionCaption_UseExistingStringValue(sAttribute, value.PrintString(), out string caption, eFormat))
            {
                return false;
            }

            target.SetValue(key, caption);
            return true;
        }

        /// <summary>
        /// The caption of a value already known (not read from the device) in the attribute's pick
        /// list; false when the attribute has no pick list or the value is not in it.
        /// </summary>
        public bool GetPickListFullDescriptionCaption_UseExistingStringValue(string sAttribute, string stringValue, out string stringPickListFullCaptionReturn, PickListLabelCaptionFormat eFormat)
        {
            stringPickListFullCaptionReturn = stringValue;
            if (Database == null || !Database.IsLoaded)
            {
                return false;
            }

            if (!clsPickLists.GetDescriptionAbbreviationForPickListAttributeValue(sAttribute, stringValue, Database, out string description, out string abbreviation, out string error))
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, error);
                return false;
            }

            stringPickListFullCaptionReturn = clsPickLists.GetCaptionBasedOnFormat(sAttribute, stringValue, description, abbreviation, eFormat);
            return true;
        }

        public void RaiseDataReady()
        {
            DataReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pick-list labels have the form "value: description"; this returns the description, or
        /// the whole string when there is no colon after the first character.
        /// </summary>
        public string stripEnumfromPickList(string fullString)
        {
            int index = fullString.IndexOf(":");
            if (index > 0)
            {
                return fullString.Substring(index + 2, fullString.Length - (index + 2));
            }

            return fullString;
        }

        #endregion

        #region ILoader

        public LoadPriority Priority => LoadPriority.High;

        /// <summary>
        /// Parameters: the attribute database file (.xlsx, or .enc decrypted first) and the device
        /// firmware version. Without them (the start-up load) nothing is loaded.
        /// </summary>
        public Task Load(params object[] parameters)
        {
            if (parameters == null || parameters.Length < 2 || !(parameters[0] is string path) || string.IsNullOrEmpty(path))
            {
                return Task.CompletedTask;
            }

            string firmwareVersion = parameters[1] as string ?? "";
            return Task.Run(() =>
            {
                clsCSVDatabase database = LoadDatabase(path, firmwareVersion);
                databasePath = path;
                Database = database;
                FillSources(database);
            });
        }

        #endregion

        #region ICSVAttributeProvider

        public ISourceList<string> AllSource { get; } = new SourceList<string>();

        public ISourceList<string> StreamSource { get; } = new SourceList<string>();

        public ISourceList<string> ImportExportSource { get; } = new SourceList<string>();

        public ISourceList<string> FiledCharSource { get; } = new SourceList<string>();

        public ISourceList<string> ElbowSource { get; } = new SourceList<string>();

        public ISourceList<clsFieldChar_V2> DeviceFiledCharSource { get; } = new SourceList<clsFieldChar_V2>();

        public ISourceList<clsElbowCorrectionItem> DeviceElbowItemsSource { get; } = new SourceList<clsElbowCorrectionItem>();

        public ISourceList<ICalibrationItem> MultipointInputs { get; } = new SourceList<ICalibrationItem>();

        public ISourceList<ICalibrationItem> MultipointOutputs { get; } = new SourceList<ICalibrationItem>();

        public ISourceList<ICalibrationItem> InterpolationValues { get; } = new SourceList<ICalibrationItem>();

        #endregion

        #region IDataFieldProvider

        /// <summary>
        /// The loaded attributes the current user may read.
        /// </summary>
        public IEnumerable<DataField> AvailableDataFields =>
            Database == null || !Database.IsLoaded
                ? Enumerable.Empty<DataField>()
                : Database.dbMain.Values.Where(x => x.IsAttributeReadableWritableForAccessLevel(accessLevelService.CurrentAccess, true, out string _)).ToList();

        #endregion

        #region Private Methods

        /// <summary>
        /// An .enc file is decrypted to a file beside it, loaded, and that file is deleted again;
        /// null when it cannot be decrypted (no key imported, damaged file).
        /// </summary>
        private clsCSVDatabase LoadDatabase(string path, string firmwareVersion)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            if (!string.Equals(Path.GetExtension(path), ".enc", StringComparison.OrdinalIgnoreCase))
            {
                return new clsCSVDatabase(path, firmwareVersion, userMessageService, accessLevelService);
            }

            string decrypted;
            try
            {
                decrypted = cryptoService.DecryptFile(new FileInfo(path), CancellationToken.None).Result;
            }
            catch (Exception ex)
            {
                LogFile.LogError(sFn, "Unable to decrypt the attribute database '" + path + "'", ex);
                return null;
            }

            try
            {
                return new clsCSVDatabase(decrypted, firmwareVersion, userMessageService, accessLevelService);
            }
            finally
            {
                try
                {
                    File.Delete(decrypted);
                }
                catch (Exception ex)
                {
                    LogFile.LogError(sFn, "Unable to delete the decrypted attribute database '" + decrypted + "'", ex);
                }
            }
        }

        private void FillSources(clsCSVDatabase database)
        {
            bool loaded = database != null && database.IsLoaded;
            Fill(AllSource, loaded ? database.GetListOfAllAttributes() : null);
            Fill(StreamSource, loaded ? database.GetListOfStreamingAttributes() : null);
            Fill(ImportExportSource, loaded ? database.GetListOfMPCImportExportAttributes() : null);
            Fill(FiledCharSource, loaded ? database.GetListOfFieldCharAttributes() : null);
            Fill(ElbowSource, loaded ? database.GetListOfElbowAttributes() : null);
        }

        private static void Fill(ISourceList<string> source, IEnumerable<string> values)
        {
            source.Edit(list =>
            {
                list.Clear();
                if (values != null)
                {
                    list.AddRange(values);
                }
            });
        }

        private bool ResolveField(DataField dataField, out DataField field)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            field = null;
            if (dataField == null || Database == null || !Database.IsLoaded)
            {
                LogFile.LogWarning(sFn, "No attribute database loaded");
                return false;
            }

            if (!Database.GetDatafieldByName(dataField.strNameLowercase, out field) || field == null)
            {
                LogFile.LogWarning(sFn, "'" + dataField.strNameOriginal + "' is not in the attribute database");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the attribute's write permission, the current user's access level and the
        /// device's manufacturing step, writes the bytes and, unless writeOnly is set, reads the
        /// value back into the log.
        /// </summary>
        private bool Write(DataField field, byte[] bytes, bool writeOnly, out ProtocolMsgType mtLocal)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            mtLocal = ProtocolMsgType.ERROR;

            if (!field.IsAttributeDefinedAsWritable(false))
            {
                LogFile.LogWarning(sFn, "'" + field.strNameOriginal + "' is " + field.ePermission + ", it cannot be written");
                return false;
            }

            if (!field.IsAttributeReadableWritableForAccessLevel(accessLevelService.CurrentAccess, false, out string accessResult))
            {
                LogFile.LogWarning(sFn, accessResult);
                return false;
            }

            if (!field.IsAttributeWritableForManufacturingState(false, ManufacturingStep.DeviceManufacturingStepComplete, out string writeStateResult))
            {
                LogFile.LogWarning(sFn, writeStateResult);
                return false;
            }

            if (!IsConnected)
            {
                LogFile.LogWarning(sFn, "Not connected, cannot write '" + field.strNameOriginal + "'");
                return false;
            }

            if (!communication.ReadWriteAttribute(false, accessLevelService.CurrentAccess, field, false, bytes.ToList(), out clsDataContainer _, out mtLocal))
            {
                LogFile.LogWarning(sFn, "Write of '" + field.strNameOriginal + "' failed: " + mtLocal);
                return false;
            }

            if (!writeOnly && field.IsAttributeReadableWritableForAccessLevel(accessLevelService.CurrentAccess, true, out string _)
                && communication.ReadWriteAttribute(false, accessLevelService.CurrentAccess, field, true, null, out clsDataContainer readBack, out ProtocolMsgType _))
            {
                LogFile.LogInfo(sFn, field.strNameOriginal + " = " + readBack.PrintString());
            }

            return true;
        }

        /// <summary>
        /// Converts text to the attribute's bytes, little-endian as clsDataContainer reads them:
        /// numbers in the attribute's type, strings as ASCII ending in 0, byte arrays from their
        /// sequence text.
        /// </summary>
        private static bool ValueToBytes(DataField field, string value, out byte[] bytes)
        {
            bytes = null;
            string text = (value ?? "").Trim();
            try
            {
                switch (field.eDataType)
                {
                    case AttributeDataType.DATA_TYPE_UINT8: bytes = new[] { byte.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture) }; break;
                    case AttributeDataType.DATA_TYPE_UINT16: bytes = BitConverter.GetBytes(ushort.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_UINT32: bytes = BitConverter.GetBytes(uint.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_UINT64: bytes = BitConverter.GetBytes(ulong.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_INT8: bytes = new[] { (byte)sbyte.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture) }; break;
                    case AttributeDataType.DATA_TYPE_INT16: bytes = BitConverter.GetBytes(short.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_INT32: bytes = BitConverter.GetBytes(int.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_INT64: bytes = BitConverter.GetBytes(long.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_F32: bytes = BitConverter.GetBytes(float.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_F64: bytes = BitConverter.GetBytes(double.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture)); break;
                    case AttributeDataType.DATA_TYPE_STRING: bytes = Encoding.ASCII.GetBytes((value ?? "") + "\0"); break;
                    default: bytes = text.ToSequenceBytes(); break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, "'" + value + "' is not a valid " + field.eDataType + " for " + field.strNameOriginal);
                return false;
            }

            return true;
        }

        #endregion
    }
}
