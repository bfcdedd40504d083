/*
 * Shared helpers for the diagnostic application: logging a ready marker, looking up WPF resources,
 * mapping calibration attribute names to number formats, firmware-based feature checks, logging
 * file checks, saving and loading settings objects in an INI file, marshalling structs to bytes
 * and comparing device attribute values. The settings methods reflect over each public instance
 * property, skip those marked IgnoreAttribute, and use the object's Section and the INI path from
 * clsConfig. CompareDataBytes builds its byte image through ConvertToArray, and the feature checks
 * read the current device type from clsGlobals. Many methods log failures through LogFile, while
 * the marshalling, comparison and hex parsing methods let exceptions through.
 */
#region Usings

using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Util.Abstract;

#endregion

namespace Diagnostic.Common.Util
{
    public class ResourceUtil : IResourceUtil
    {
        #region Public Methods

        /// <summary>
        /// Writes an empty log line, then a timestamped ready marker.
        /// </summary>
        public void IndicateReady()
        {
            LogFile.LogInfo("");
            LogFile.LogInfo(DateTime.Now + ",  DRANOVIA DIAGNOSTIC GUI READY");
        }

        /// <summary>
        /// Searches the application's merged dictionaries in order and returns the first non-null
        /// hit; keys held only in the top-level dictionary are not searched. With no current
        /// Application, resources is null and the foreach throws; a miss casts null to T, which
        /// throws for value types.
        /// </summary>
        public T FindResource<T>(string key)
        {
            object result = null;

            var resources = Application.Current?.Resources.MergedDictionaries;
            foreach (var resource in resources)
            {
                result = resource[key];
                if (result != null)
                {
                    break;
                }
            }

            return (T) result;
        }

        public string GetNumericFormatForAttribute(string attribute)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            string sFormat = "";
            try
            {
                // Digits and hyphens are removed and the rest is lowercased before matching, so
                // "CalGain-2" and "calgain3" both map to "calgain".
                string sSplit = Regex.Replace(attribute, @"[\d-]", string.Empty).ToLower();
                switch (sSplit)
                {
                    case "calelbowcorrection":

                    case "calvolt":
                    case "caloffset":
                    case "calgain":
                    case "tablevolt":
                    case "tablevel":
                    case "calflow":

                        // Six decimal places; for example 1.5 formats as 1.500000.
                        sFormat = "0.000000";
                        break;

                    case "calelbowslope":
                        sFormat = "0.00000";
                        break;

                    case "calfieldcharactx":
                    case "calfieldcharact":
                    case "calppgfactor":
                        sFormat = "0.000";
                        break;

                    case "calactualflowgpm":
                    case "caldeviceflow":
                    case "calreferenceflow":
                        sFormat = "0.00";
                        break;

                    case "calmeasuredtimesec":
                    case "calmeasuredtime":
                    case "caltemp":
                        sFormat = "0.0";
                        break;

                    case "calmeasuredpulses":
                        sFormat = "0";
                        break;

                    // An unknown name falls back to "0" (whole numbers) and logs a warning; only
                    // an exception, such as one from a null attribute, leaves the empty string as
                    // the result.
                    default:
                        sFormat = "0";
                        LogFile.LogWarning(sSection, "Unknown attribute: " + attribute);
                        break;
                }
            }
            catch (Exception error)
            {
                string msg = "Determining Field '" + attribute + "' Format";
                LogFile.LogError(sSection, msg, error, true);
            }

            return sFormat;
        }

        /// <summary>
        /// Only the listed device families can return true, and any other device type gives false.
        /// Each family passes its own version threshold to clsConfig's compatibility check, and
        /// because a device type matches at most one block, the blocks do not interfere.
        /// </summary>
        public bool IsMPCSupported(string firmwareVersion)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            bool result = false;
            if (clsGlobals.DeviceType == DeviceType.MAGNETIC_PLATFORM)
            {
                if (clsConfig.IsAttributeFirmwareVersionCompatible(firmwareVersion, "0.1.57", "", out string _))
                {
                    result = true;
                }
            }

            if (clsGlobals.DeviceType == DeviceType.FT_3400 || clsGlobals.DeviceType == DeviceType.FT_3500)
            {
                if (clsConfig.IsAttributeFirmwareVersionCompatible(firmwareVersion, "0.1.83", "", out string _))
                {
                    result = true;
                }
            }

            if (clsGlobals.DeviceType == DeviceType.F4600_BASE || clsGlobals.DeviceType == DeviceType.F4600_HIGH)
            {
                if (clsConfig.IsAttributeFirmwareVersionCompatible(firmwareVersion, "0.1.24", "", out string _))
                {
                    result = true;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Only the magnetic platform can report support. When its version check fails, output is
        /// filled with the current and required versions; other device types get false with an
        /// empty output.
        /// </summary>
        public bool IsFieldCharacterizationSupported(string firmwareVersion, out string output)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            bool result = false;
            output = "";
            if (clsGlobals.DeviceType == DeviceType.MAGNETIC_PLATFORM)
            {
                if (clsConfig.IsAttributeFirmwareVersionCompatible(firmwareVersion, "1.1.10", "", out string _))
                {
                    result = true;
                }
                else
                {
                    output = "Current Firmware Version: " + firmwareVersion + ", Required Minimum Firmware Version: 1.1.10";
                }
            }

            return result;
        }

        /// <summary>
        /// Same device rule and version threshold as IsFieldCharacterizationSupported, kept as a
        /// separate method.
        /// </summary>
        public bool IsElbowCorrectionSupported(string firmwareVersion, out string output)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            bool result = false;
            output = "";
            if (clsGlobals.DeviceType == DeviceType.MAGNETIC_PLATFORM)
            {
                if (clsConfig.IsAttributeFirmwareVersionCompatible(firmwareVersion, "1.1.10", "", out string _))
                {
                    result = true;
                }
                else
                {
                    output = "Current Firmware Version: " + firmwareVersion + ", Required Minimum Firmware Version: 1.1.10";
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true once the file is found to exist, even if listing its contents later throws;
        /// a null, blank or missing path gives false. Every path ends by logging info.
        /// </summary>
        public bool ShowFileInfo(string sFile, string sType, bool logContents = false)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            bool bResult = false;
            string info = "Verifying " + sType + " '" + sFile + "': ";
            try
            {
                if (sFile.Trim().Length > 0)
                {
                    FileInfo fi = new FileInfo(sFile);
                    if (!fi.Exists)
                    {
                        info = info + "... File Error or File Does Not exist.";
                    }
                    else
                    {
                        info = info + "File Verified."; 
                        bResult = true;
                        // When contents are logged, the status line is written first and info is
                        // then cleared, so the final LogInfo writes an empty line instead of
                        // repeating it.
                        if (logContents)
                        {
                            LogFile.LogInfo(info);
                            LogFile.LogInfo("");
                        
                            LogFile.LogInfo("Contents of '" + sFile + "'");
                            LogFile.LogInfo("");
                            // Numbering starts at 1; if i is still 1 after the loop, no lines were
                            // read.
                            int i = 1;
                            foreach (var line in File.ReadAllLines(sFile))
                            {
                                LogFile.LogInfo(string.Format("{0}: {1}", i++, line));
                            }
                            if (i == 1)
                            {
                                LogFile.LogInfo("=== FILE IS EMPTY ==");
                            }
                            LogFile.LogInfo("");
                            info = "";
                        }
                    }
                }
                else
                {
                    info = info + "... Error: No File to Verify.";
                }
            }
            catch (Exception error)
            {
                string msg = "Showing FileInfo";
                LogFile.LogError(sSection, msg, error, true);
            }

            LogFile.LogInfo(info);
            return bResult;
        }

        /// <summary>
        /// Writes each public instance property that lacks IgnoreAttribute as a key named after the
        /// property under target.Section; a null value is passed on as null. A failure on one
        /// property is logged, and the remaining properties are still saved.
        /// </summary>
        public void SaveSetting<T>(T target) where T : IStoreValues
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                try
                {
                    if (property.CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(IgnoreAttribute)) == null)
                    {
                        clsConfig.WriteINIValue(target.Section, property.Name, property.GetValue(target)?.ToString(), clsConfig.GetApplicationIniFilePath());
                    }
                }
                catch (Exception error)
                {
                    LogFile.LogError("SaveSettings", "Could not save " + property.Name + ".", error);
                }
            }
        }

        /// <summary>
        /// Same loop as SaveSetting, run on a task-pool thread; the token only prevents the task
        /// from starting.
        /// </summary>
        public Task SaveSettingAsync<T>(T target, CancellationToken token = default) where T : IStoreValues
        {
            return Task.Factory.StartNew(() =>
            {
                foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    try
                    {
                        if (property.CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(IgnoreAttribute)) == null)
                        {
                            clsConfig.WriteINIValue(target.Section, property.Name, property.GetValue(target)?.ToString(), clsConfig.GetApplicationIniFilePath());
                        }
                    }
                    catch (Exception error)
                    {
                        LogFile.LogError("SaveSettings", "Could not save " + property.Name + ".", error);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Reads each non-ignored property from the INI file and converts it by property type.
        /// Enums go through Enum.Parse, and only bool, int, float, double, decimal and non-empty
        /// strings are assigned, so properties of other types are read but left unchanged. A value
        /// that fails to convert is logged together with the raw text, and that property keeps its
        /// current value.
        /// </summary>
        public Task LoadSettingAsync<T>(T target, CancellationToken token = default) where T : IStoreValues
        {
            return Task.Factory.StartNew(() =>
            {
                foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    string value = string.Empty;

                    try
                    {
                        if (property.CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(IgnoreAttribute)) == null)
                        {
                            // The last argument is default(T)?.ToString(), which is null whenever
                            // the settings type T is a class.
                            value = clsConfig.ReadINIValue(target.Section,
                                                           property.Name,
                                                           clsConfig.GetApplicationIniFilePath(),
                                                           default(T)?.ToString());

                            if (property.PropertyType.IsEnum)
                            {
                                property.SetValue(target, Enum.Parse(property.PropertyType, value));
                            }
                            else
                            {
                                if (property.PropertyType == typeof(bool))
                                {
                                    property.SetValue(target, Convert.ToBoolean(value));
                                }

                                if (property.PropertyType == typeof(int))
                                {
                                    property.SetValue(target, Convert.ToInt32(value));
                                }

                                if (property.PropertyType == typeof(float))
                                {
                                    property.SetValue(target, Convert.ToSingle(value));
                                }

                                if (property.PropertyType == typeof(double))
                                {
                                    property.SetValue(target, Convert.ToDouble(value));
                                }

                                if (property.PropertyType == typeof(decimal))
                                {
                                    property.SetValue(target, Convert.ToDecimal(value));
                                }

                                // An empty read leaves the existing string value in place.
                                if (property.PropertyType == typeof(string) && !string.IsNullOrEmpty(value))
                                {
                                    property.SetValue(target, value);
                                }
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        LogFile.LogError("LoadSettings", "Could not load " + property.Name + " with value " + value, error);
                    }
                }
            });
        }

        /// <summary>
        /// Returns the absolute path only when clsConfig accepts the folder; otherwise, or if
        /// GetFullPath throws, the input is returned unchanged.
        /// </summary>
        public string FormatFolderPath(string folder)
        {
            string sSection = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (clsConfig.IsDirectoryValid(folder))
                {
                    return Path.GetFullPath(folder);
                }

                return folder;
            }
            catch (Exception error)
            {
                string msg = "Error Formatting Folder: '" + folder + "'";
                LogFile.LogError(sSection, msg, error);
                return folder;
            }
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory and marshals them into a T; the buffer length
        /// sets how much is copied, and the layout of T sets how much is read back.
        /// </summary>
        public T ConvertFromArray<T>(byte[] buffer)
        {
            int size = buffer.Length;
            IntPtr pMemory = Marshal.AllocHGlobal(size);

            Marshal.Copy(buffer, 0, pMemory, size);
            T data = Marshal.PtrToStructure<T>(pMemory);

            Marshal.FreeHGlobal(pMemory);

            return data;
        }

        /// <summary>
        /// Inverse of ConvertFromArray: sizes the buffer by Marshal.SizeOf and copies the
        /// marshalled bytes out. For an int this gives 4 bytes in machine order, so 1 becomes 01 00
        /// 00 00 on little-endian hardware.
        /// </summary>
        public byte[] ConvertToArray<T>(T target)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[size];

            IntPtr pMemory = Marshal.AllocHGlobal(size);
            // false because the unmanaged block is new and holds no earlier structure that would
            // need to be freed first.
            Marshal.StructureToPtr(target, pMemory, false);

            Marshal.Copy(pMemory, buffer, 0, size);

            Marshal.FreeHGlobal(pMemory);

            return buffer;
        }

        /// <summary>
        /// Parses the hex text, with or without a 0x prefix, as the type the AttributeDataType case
        /// names and compares it with the unboxed data. Null data or empty hex returns false. data
        /// must be boxed as exactly the type it is cast to, or the unbox throws
        /// InvalidCastException.
        /// </summary>
        public bool CompareDataHex(object data, AttributeDataType type, string hex)
        {
            if ((data == null) || string.IsNullOrEmpty(hex))
            {
                return false;
            }

            string value = hex;
            if (hex.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                value = hex.Substring(2);
            }

            switch (type)
            {
                case AttributeDataType.DATA_TYPE_UINT8:
                    return short.Parse(value, NumberStyles.HexNumber) == (short) data;

                case AttributeDataType.DATA_TYPE_UINT16:
                    return ushort.Parse(value, NumberStyles.HexNumber) == (ushort) data;

                case AttributeDataType.DATA_TYPE_UINT32:
                    return uint.Parse(value, NumberStyles.HexNumber) == (uint) data;

                case AttributeDataType.DATA_TYPE_UINT64:
                    return ulong.Parse(value, NumberStyles.HexNumber) == (ulong) data;

                case AttributeDataType.DATA_TYPE_INT8:
                    return short.Parse(value, NumberStyles.HexNumber) == (short) data;

                case AttributeDataType.DATA_TYPE_INT16:
                    return short.Parse(value, NumberStyles.HexNumber) == (short) data;

                case AttributeDataType.DATA_TYPE_INT32:
                    return int.Parse(value, NumberStyles.HexNumber) == (int) data;

                case AttributeDataType.DATA_TYPE_INT64:
                    return long.Parse(value, NumberStyles.HexNumber) == (long) data;

                case AttributeDataType.DATA_TYPE_F32:
                    // The hex is read as a raw IEEE bit pattern, so 3F800000 gives 1.0f; values
                    // within 0.05 of each other count as equal.
                    return Math.Abs(BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(value, NumberStyles.HexNumber)), 0) - (float) data) < 0.05;

                case AttributeDataType.DATA_TYPE_F64:
                    // Same tolerance for doubles; 3FF0000000000000 decodes to 1.0.
                    return Math.Abs(BitConverter.Int64BitsToDouble(long.Parse(value, NumberStyles.HexNumber)) - (double) data) < 0.05;

                case AttributeDataType.DATA_TYPE_BYTEARRAY:
                    // Only as many bytes as data holds are compared, so any hex bytes beyond its
                    // length are ignored.
                    byte[] dataBytes = clsConfig.ByteArrayFrom0xString(value);
                    byte[] buffer = (byte[]) data;

                    for (int index = 0; index < buffer.Length; index++)
                    {
                        if (buffer[index] != dataBytes[index])
                        {
                            return false;
                        }
                    }
                    return true;

                case AttributeDataType.DATA_TYPE_STRING:
                    // Compares the hex text itself, after prefix removal, with the string
                    // ordinally; no hex decoding happens here.
                    return string.Equals((string) data, value);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Turns data into bytes by type (marshalled bytes for numbers, UTF-8 for strings, the
        /// array itself for byte arrays) and compares them with the start of bytes. For example,
        /// INT32 data 258 gives 02 01 00 00 on little-endian hardware, which matches any bytes
        /// array that begins with those four values.
        /// </summary>
        public bool CompareDataBytes(object data, AttributeDataType type, byte[] bytes)
        {
            byte[] buffer;
            switch (type)
            {
                case AttributeDataType.DATA_TYPE_UINT8:
                    buffer = ConvertToArray((short) data);
                    break;

                case AttributeDataType.DATA_TYPE_UINT16:
                    buffer = ConvertToArray((ushort) data);
                    break;

                case AttributeDataType.DATA_TYPE_UINT32:
                    buffer = ConvertToArray((uint) data);
                    break;

                case AttributeDataType.DATA_TYPE_UINT64:
                    buffer = ConvertToArray((ulong) data);
                    break;

                case AttributeDataType.DATA_TYPE_INT8:
                    buffer = ConvertToArray((short) data);
                    break;

                case AttributeDataType.DATA_TYPE_INT16:
                    buffer = ConvertToArray((short) data);
                    break;

                case AttributeDataType.DATA_TYPE_INT32:
                    buffer = ConvertToArray((int) data);
                    break;

                case AttributeDataType.DATA_TYPE_INT64:
                    buffer = ConvertToArray((long) data);
                    break;

                case AttributeDataType.DATA_TYPE_F32:
                    buffer = ConvertToArray((float) data);
                    break;

                case AttributeDataType.DATA_TYPE_F64:
                    buffer =ConvertToArray((double) data);
                    break;

                case AttributeDataType.DATA_TYPE_BYTEARRAY:
                    buffer = (byte[]) data;
                    break;

                case AttributeDataType.DATA_TYPE_STRING:
                    buffer = Encoding.UTF8.GetBytes((string) data);
                    break;

                default:
                    return false;
            }

            // Only buffer.Length bytes are checked, so bytes may be longer and still match.
            for (int index = 0; index < buffer.Length; index++)
            {
                if (buffer[index] != bytes[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns hex text into decimal text. With a 0x prefix, comma-separated parts are converted
        /// one by one, so "0x0A,0x1F" becomes "10,31" and a single "0x10" becomes "16". Without the
        /// prefix the whole string is parsed as hex, so "1F" becomes "31". Empty entries from
        /// doubled commas are dropped.
        /// </summary>
        public string ConvertHexToInt(string hexValue)
        {
            string value, number;
            
            if (hexValue.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                string[] values = hexValue.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (values.Length > 1)
                {
                    StringBuilder sb = new StringBuilder();

                    for (int index = 0; index < values.Length; index++)
                    {
                        // Each part loses its first two characters without a check, so every part
                        // must carry its own 0x prefix.
                        value = values[index].Substring(2);
                        sb.Append(int
                                      .Parse(
                                          value,
                                          NumberStyles.HexNumber));

                        if (index < values.Length - 1)
                        {
                            sb.Append(",");
                        }
                    }

                    number = sb.ToString();
                }
                else
                {
                    value = hexValue.Substring(2);
                    number = int
                             .Parse(
                                 value,
                                 NumberStyles.HexNumber).ToString();
                }
            }
            else
            {
                value = hexValue;
                number = int
                         .Parse(
                             value,
                             NumberStyles.HexNumber).ToString();
            }

            return number;
        }

        /// <summary>
        /// Reads a manifest resource as text; name must be the full manifest resource name, and a
        /// missing resource gives a null stream, which the StreamReader constructor rejects with
        /// ArgumentNullException.
        /// </summary>
        public string ReadEmbeddedResource(string name, Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion
    }
}
