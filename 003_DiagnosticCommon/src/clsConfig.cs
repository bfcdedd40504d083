using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;

namespace Diagnostic.Common
{
    /// <summary>
    /// Shared helpers: application folders and files, settings (INI) files, file and folder
    /// checks, number and byte-array conversions, firmware version rules and operator prompts.
    /// The members that work on the attribute database, the device link and the dialogs are in
    /// clsConfig.Device.cs.
    /// </summary>
    public static partial class clsConfig
    {
        #region Values

        /// <summary>
        /// Version of the layout of the communications statistics file (CommunicationsLog).
        /// </summary>
        public static string stringCommunicationsLogVersion = "1.0";

        /// <summary>
        /// Entries that the application log could not write normally: a log call made from within
        /// logging, or a log file that could not be written. Reset by each new CommunicationsLog.
        /// </summary>
        public static long longRecursionAndFileSystemSafeMessagesCount = 0;

        /// <summary>
        /// True while the navigation menu visits every page once at start-up to create its view.
        /// </summary>
        public static bool InitializeViews { get; set; } = false;

        /// <summary>
        /// Label shown beside the version, indexed by (int)DeviceType: bootloaders report a
        /// bootloader version, every other device a firmware version.
        /// </summary>
        public static readonly string[] DeviceTypeFirmwareVersionLabels =
            Enumerable.Range(0, Enum.GetValues(typeof(DeviceType)).Cast<int>().Max() + 1)
                .Select(x => ((DeviceType)x == DeviceType.BOOTLOADER_SAME70 || (DeviceType)x == DeviceType.BOOTLOADER_STM32) ? "Bootloader Version" : "Firmware Version")
                .ToArray();

        #endregion

        #region Folders and application files

        /// <summary>
        /// The user's roaming application data folder.
        /// </summary>
        public static string ApplicationDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>
        /// The user's documents folder; data files go here when no folder was chosen.
        /// </summary>
        public static string UserDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>
        /// The program's folder in the user's documents (settings, logs), ending in a separator.
        /// </summary>
        public static string UserDocumentsGUIFolder => Path.Combine(UserDataFolder, "DiagnosticGUI") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Folder of the application log and the communications statistics files.
        /// </summary>
        public static string UserDocumentsGUILogsFolder => Path.Combine(UserDocumentsGUIFolder, "Logs") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Folder where the per-operation diagnostic log exports (DeviceEvents) are written.
        /// </summary>
        public static string UserDocumentsGUILogsDiagnosticLogsFolder => Path.Combine(UserDocumentsGUILogsFolder, "DiagnosticLogs") + Path.DirectorySeparatorChar;

        /// <summary>
        /// The application log file that LogFile writes.
        /// </summary>
        public static string GetApplicationLogFilePath()
        {
            return Path.Combine(UserDocumentsGUILogsFolder, "DiagnosticGUI.log.txt");
        }

        /// <summary>
        /// The settings file (one INI section per settings group).
        /// </summary>
        public static string GetApplicationIniFilePath()
        {
            return Path.Combine(UserDocumentsGUIFolder, "DiagnosticGUI.ini");
        }

        /// <summary>
        /// The spreadsheet index: section [Spreadsheets], one key per device type naming its
        /// attribute database.
        /// </summary>
        public static string GetSpreadsheetsInitFilePath()
        {
            CheckDir(UserDocumentsGUIFolder);
            return Path.Combine(UserDocumentsGUIFolder, "DeviceAutoDetect.ini");
        }

        /// <summary>
        /// The communications statistics file. With boolSessionFile each session gets its own file,
        /// named by the time it starts.
        /// </summary>
        public static string GetApplicationCommunicationsLogFilePath(bool boolSessionFile)
        {
            CheckDir(UserDocumentsGUILogsFolder);
            string name = "DiagnosticGUI.CommsLog";
            if (boolSessionFile)
                name += "." + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            return Path.Combine(UserDocumentsGUILogsFolder, name + ".csv");
        }

        #endregion

        #region File and folder helpers

        /// <summary>
        /// Makes sure the folder exists (creating it when needed) and returns its full path ending
        /// in a separator. Returns "" when the folder cannot be made.
        /// </summary>
        public static string CheckDir(string Folder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Folder))
                    return "";

                string full = Path.GetFullPath(Folder.Trim());
                if (!Directory.Exists(full))
                    Directory.CreateDirectory(full);

                if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && !full.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    full += Path.DirectorySeparatorChar;
                return full;
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(CheckDir), "Unable to create or verify folder '" + Folder + "'", ex);
                return "";
            }
        }

        /// <summary>
        /// Trims a folder typed or stored by the user (blanks and quotes) and ends it in a
        /// separator. A blank folder stays blank.
        /// </summary>
        public static string FormatDirectory(string Folder)
        {
            string result = (Folder ?? "").Trim().Trim('"').Trim();
            if (result.Length == 0)
                return "";
            if (!result.EndsWith("\\") && !result.EndsWith("/"))
                result += Path.DirectorySeparatorChar;
            return result;
        }

        public static bool IsDirectoryValid(string Folder)
        {
            return !string.IsNullOrWhiteSpace(Folder) && Directory.Exists(Folder);
        }

        public static bool IsFileValid(string FilePath)
        {
            return !string.IsNullOrWhiteSpace(FilePath) && File.Exists(FilePath);
        }

        /// <summary>
        /// The FileInfo of the path. A file that does not exist yet is created empty (its folder
        /// must exist), so its Length is 0 and writing can start there.
        /// </summary>
        public static FileInfo GetFileinfoForPath(string FilePath)
        {
            var info = new FileInfo(FilePath);
            if (!info.Exists && info.Directory != null && info.Directory.Exists)
            {
                using (File.Create(FilePath)) { }
                info.Refresh();
            }
            return info;
        }

        /// <summary>
        /// Copies the file; returns the destination path, or "" when the copy failed.
        /// </summary>
        public static string CopyFile(string SourceFile, string DestinationFile, bool Overwrite)
        {
            try
            {
                File.Copy(SourceFile, DestinationFile, Overwrite);
                return DestinationFile;
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(CopyFile), "Unable to copy '" + SourceFile + "' to '" + DestinationFile + "'", ex);
                return "";
            }
        }

        /// <summary>
        /// Deletes the file; true when it is gone afterwards.
        /// </summary>
        public static bool DeleteFile(string FilePath)
        {
            try
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
                return !File.Exists(FilePath);
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(DeleteFile), "Unable to delete '" + FilePath + "'", ex);
                return false;
            }
        }

        /// <summary>
        /// A name beside the file that does not exist yet: name_yyyyMMdd_HHmmss.ext, with _1, _2..
        /// added when that is taken too.
        /// </summary>
        public static string GetUniqueBackupFileName(string FilePath)
        {
            string folder = Path.GetDirectoryName(FilePath) ?? "";
            string name = Path.GetFileNameWithoutExtension(FilePath);
            string extension = Path.GetExtension(FilePath);
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            string candidate = Path.Combine(folder, name + "_" + stamp + extension);
            for (int i = 1; File.Exists(candidate); i++)
                candidate = Path.Combine(folder, name + "_" + stamp + "_" + i + extension);
            return candidate;
        }

        /// <summary>
        /// Creates a new empty file with the extension in the temporary folder.
        /// </summary>
        public static bool CreateTemporaryFileInTEMP(string Extension, out string FileName)
        {
            FileName = "";
            try
            {
                string extension = (Extension ?? "").StartsWith(".") ? Extension : "." + Extension;
                string candidate = Path.Combine(Path.GetTempPath(), "DiagnosticGUI_" + Guid.NewGuid().ToString("N") + extension);
                using (File.Create(candidate)) { }
                FileName = candidate;
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(CreateTemporaryFileInTEMP), "Unable to create a temporary file", ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the lines to the file, replacing its content.
        /// </summary>
        public static bool WriteListStringToFile(IEnumerable<string> Lines, string FilePath)
        {
            try
            {
                File.WriteAllLines(FilePath, Lines ?? new string[0]);
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(WriteListStringToFile), "Unable to write '" + FilePath + "'", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the file with the program the system associates with it.
        /// </summary>
        public static bool ShellFile(string FilePath)
        {
            try
            {
                Process.Start(new ProcessStartInfo(FilePath) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogError(nameof(ShellFile), "Unable to open '" + FilePath + "'", ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the characters that a Windows file name cannot hold.
        /// </summary>
        public static string RemoveInvalidFileNamePathCharacters(string FileName)
        {
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*"));
            return new string((FileName ?? "").Where(c => c >= ' ' && !invalid.Contains(c)).ToArray());
        }

        #endregion

        #region INI files

        private static readonly object IniLock = new object();

        /// <summary>
        /// Value of Key in [Section] of the INI file (names compared ignoring case), or Default
        /// when the file, the section or the key is missing ("" for a null Default, as the
        /// Windows INI API gives).
        /// </summary>
        public static string ReadINIValue(string Section, string Key, string IniFile, string Default = "")
        {
            lock (IniLock)
            {
                if (!IsFileValid(IniFile))
                    return Default ?? "";

                string current = null;
                foreach (string raw in File.ReadAllLines(IniFile))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }

                    int equals = line.IndexOf('=');
                    if (equals > 0 && string.Equals(current, Section, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(equals + 1).Trim();
                    }
                }
                return Default ?? "";
            }
        }

        /// <summary>
        /// Sets Key in [Section] of the INI file, adding the section, the key or the file as
        /// needed. A null value removes the key.
        /// </summary>
        public static bool WriteINIValue(string Section, string Key, string Value, string IniFile)
        {
            lock (IniLock)
            {
                List<string> lines = File.Exists(IniFile) ? File.ReadAllLines(IniFile).ToList() : new List<string>();

                int sectionStart = -1, sectionEnd = lines.Count, keyLine = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        if (sectionStart >= 0)
                        {
                            sectionEnd = i;
                            break;
                        }
                        if (string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                            sectionStart = i;
                        continue;
                    }

                    int equals = line.IndexOf('=');
                    if (sectionStart >= 0 && keyLine < 0 && equals > 0 && !line.StartsWith(";") &&
                        string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        keyLine = i;
                    }
                }

                if (Value == null)
                {
                    if (keyLine >= 0)
                        lines.RemoveAt(keyLine);
                }
                else if (keyLine >= 0)
                {
                    lines[keyLine] = Key + "=" + Value;
                }
                else if (sectionStart >= 0)
                {
                    // After the last non-blank line of the section.
                    int insertAt = sectionEnd;
                    while (insertAt - 1 > sectionStart && lines[insertAt - 1].Trim().Length == 0)
                        insertAt--;
                    lines.Insert(insertAt, Key + "=" + Value);
                }
                else
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                        lines.Add("");
                    lines.Add("[" + Section + "]");
                    lines.Add(Key + "=" + Value);
                }

                string folder = Path.GetDirectoryName(Path.GetFullPath(IniFile));
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllLines(IniFile, lines);
                return true;
            }
        }

        #endregion

        #region Text and number helpers

        /// <summary>
        /// Pads a label on the right to the width, so values written after it line up.
        /// </summary>
        public static string PadLead(string Text, int Width)
        {
            return (Text ?? "").PadRight(Width);
        }

        /// <summary>
        /// True when the text is a number in the current culture (sign, decimals, thousands
        /// separators and exponent allowed). Blank is not numeric.
        /// </summary>
        public static bool IsNumeric(string Text)
        {
            if (string.IsNullOrWhiteSpace(Text))
                return false;
            return double.TryParse(Text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double _);
        }

        public static bool IsValidInteger(string Text)
        {
            return int.TryParse((Text ?? "").Trim(), out int _);
        }

        /// <summary>
        /// The integer in the text, or 0 when there is none.
        /// </summary>
        public static int ReturnValidInt(string Text)
        {
            return int.TryParse((Text ?? "").Trim(), out int value) ? value : 0;
        }

        /// <summary>
        /// The decimal in the text, or 0 when there is none.
        /// </summary>
        public static decimal ReturnValidDecimal(string Text)
        {
            return decimal.TryParse((Text ?? "").Trim(), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal value) ? value : 0m;
        }

        /// <summary>
        /// True when ToSearch contains any of the strings (ordinal compare). Callers pass lower
        /// case text.
        /// </summary>
        public static bool IsAnyStringToFindInToSeach(string ToSearch, string[] StringsToFind)
        {
            if (ToSearch == null || StringsToFind == null)
                return false;
            return StringsToFind.Any(s => !string.IsNullOrEmpty(s) && ToSearch.Contains(s));
        }

        /// <summary>
        /// True when the text equals one of the strings exactly.
        /// </summary>
        public static bool StringEqualToAnyString(string Text, string[] Strings)
        {
            if (Text == null || Strings == null)
                return false;
            return Strings.Any(s => string.Equals(Text, s, StringComparison.Ordinal));
        }

        /// <summary>
        /// Copy of the array from StartIndex on; null gives an empty array.
        /// </summary>
        public static string[] StringArrayCopy(string[] Source, int StartIndex)
        {
            if (Source == null || StartIndex >= Source.Length)
                return new string[0];
            return Source.Skip(Math.Max(0, StartIndex)).ToArray();
        }

        /// <summary>
        /// The digits of the text, in order ("&lt;=30" gives "30").
        /// </summary>
        public static string GetNumericCharsOnlyFromStringViaRegex(string CallingFunction, string Text)
        {
            try
            {
                return Regex.Replace(Text ?? "", "[^0-9]", "");
            }
            catch (Exception ex)
            {
                LogFile.LogError(CallingFunction + "." + nameof(GetNumericCharsOnlyFromStringViaRegex), "Unable to extract digits from '" + Text + "'", ex);
                return "";
            }
        }

        /// <summary>
        /// The exception's type and message, followed by those of its inner exceptions.
        /// </summary>
        public static string GetErrorString(Exception ex)
        {
            if (ex == null)
                return "";
            var text = new StringBuilder(ex.GetType().Name + ": " + ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                text.Append(" --> " + inner.GetType().Name + ": " + inner.Message);
            return text.ToString();
        }

        /// <summary>
        /// Blocks the calling thread for the time in milliseconds.
        /// </summary>
        public static void Wait(double Milliseconds)
        {
            if (Milliseconds > 0)
                Thread.Sleep(TimeSpan.FromMilliseconds(Milliseconds));
        }

        /// <summary>
        /// Traces a function name or a status word to the application log file (not the log panel)
        /// and the debugger; Call marks the trace as a function being entered.
        /// </summary>
        public static void OutputFunction(string Function, bool Call = false)
        {
            string text = (Call ? "Call: " : "") + Function;
            Debug.WriteLine(text);
            LogFile.LogInfo(">> " + text, false, false);
        }

        #endregion

        #region Byte arrays and hex

        /// <summary>
        /// Upper-case hex, two digits per byte, separated by spaces ("0A FF").
        /// </summary>
        public static string ByteArrayToHexForDisplay(byte[] Bytes)
        {
            if (Bytes == null)
                return "";
            return string.Join(" ", Bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// The byte as two upper-case hex digits.
        /// </summary>
        public static string ByteToHexForDisplay(byte Value)
        {
            return Value.ToString("X2");
        }

        /// <summary>
        /// Hex text to bytes, two digits per byte ("FFFFFF" gives three 0xFF).
        /// </summary>
        public static byte[] StringOf2ByteHexCharsToByteArrayFastest(string Hex)
        {
            Hex = Hex ?? "";
            if (Hex.Length % 2 != 0)
                throw new ArgumentException("Hex text must have two digits per byte: '" + Hex + "'");

            byte[] bytes = new byte[Hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((HexDigit(Hex[2 * i]) << 4) | HexDigit(Hex[2 * i + 1]));
            return bytes;
        }

        /// <summary>
        /// Hex text with an optional 0x prefix and optional blanks, "0x" before each byte or
        /// separators ("0x0AFF", "0A FF", "0x0A 0xFF") to bytes.
        /// </summary>
        public static byte[] ByteArrayFrom0xString(string Hex)
        {
            string text = Regex.Replace(Hex ?? "", "0[xX]", "");
            text = Regex.Replace(text, @"[\s,:\-]", "");
            return StringOf2ByteHexCharsToByteArrayFastest(text);
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new ArgumentException("Not a hex digit: '" + c + "'");
        }

        /// <summary>
        /// The text's characters as UTF-8 bytes, so hidden characters show in a hex display.
        /// </summary>
        public static byte[] StringToByteArray(string Text)
        {
            return Encoding.UTF8.GetBytes(Text ?? "");
        }

        public static byte[] ByteArrayCopy(byte[] Source)
        {
            return Source == null ? new byte[0] : (byte[])Source.Clone();
        }

        /// <summary>
        /// First followed by Second in a new array.
        /// </summary>
        public static byte[] ByteArrayConcatenate(byte[] First, byte[] Second)
        {
            First = First ?? new byte[0];
            Second = Second ?? new byte[0];
            byte[] result = new byte[First.Length + Second.Length];
            Buffer.BlockCopy(First, 0, result, 0, First.Length);
            Buffer.BlockCopy(Second, 0, result, First.Length, Second.Length);
            return result;
        }

        /// <summary>
        /// Length bytes from Start; fewer when the source ends first.
        /// </summary>
        public static byte[] ByteArraySubarray(byte[] Source, int Start, int Length)
        {
            int count = Math.Max(0, Math.Min(Length, Source.Length - Start));
            byte[] result = new byte[count];
            Array.Copy(Source, Start, result, 0, count);
            return result;
        }

        /// <summary>
        /// Packet number PacketNumber (from 0) of PacketSize bytes; the last packet may be shorter.
        /// </summary>
        public static byte[] GetPacketFromByteArray(byte[] Source, int PacketNumber, int PacketSize)
        {
            return ByteArraySubarray(Source, PacketNumber * PacketSize, PacketSize);
        }

        /// <summary>
        /// True when both arrays hold the same bytes.
        /// </summary>
        public static bool ByteArraysCompare(byte[] First, byte[] Second)
        {
            if (First == null || Second == null)
                return First == Second;
            return First.SequenceEqual(Second);
        }

        /// <summary>
        /// Four bytes from Start, least significant first.
        /// </summary>
        public static int ByteArrayToLittleEndianInt(byte[] Bytes, int Start)
        {
            return Bytes[Start] | (Bytes[Start + 1] << 8) | (Bytes[Start + 2] << 16) | (Bytes[Start + 3] << 24);
        }

        /// <summary>
        /// Two bytes from Start, least significant first.
        /// </summary>
        public static ushort ByteArrayToUShort(byte[] Bytes, int Start)
        {
            return (ushort)(Bytes[Start] | (Bytes[Start + 1] << 8));
        }

        /// <summary>
        /// Two bytes from Start, most significant first, as the SAME70 bootloader reports a CRC.
        /// </summary>
        public static ushort ByteArrayToUShortForSAME70(byte[] Bytes, int Start)
        {
            return (ushort)((Bytes[Start] << 8) | Bytes[Start + 1]);
        }

        /// <summary>
        /// The value as two bytes, most significant first, so it reads like the file CRC bytes.
        /// </summary>
        public static byte[] UShortToByteArray(ushort Value)
        {
            return new byte[] { (byte)(Value >> 8), (byte)(Value & 0xFF) };
        }

        #endregion

        #region Firmware versions and devices

        /// <summary>
        /// Checks the device firmware version against an attribute's minimum and maximum version
        /// (both inclusive; a blank limit is no limit). Versions are compared part by part as
        /// numbers ("1.1.10" is above "1.1.9"); missing parts count as 0. When the device version
        /// is unknown (blank) every attribute is compatible. A limit that is not a version is
        /// ignored. Status tells why an attribute is not compatible.
        /// </summary>
        public static bool IsAttributeFirmwareVersionCompatible(string DeviceFirmwareVersion, string MinimumFirmwareVersion, string MaximumFirmwareVersion, out string Status)
        {
            Status = "";

            if (!TryParseVersion(DeviceFirmwareVersion, out int[] device))
            {
                Status = "Device Firmware Version '" + DeviceFirmwareVersion + "' unknown, no limit applied";
                return true;
            }

            if (TryParseVersion(MinimumFirmwareVersion, out int[] minimum) && CompareVersions(device, minimum) < 0)
            {
                Status = DeviceFirmwareVersion.Trim() + " < Minimum " + MinimumFirmwareVersion.Trim();
                return false;
            }

            if (TryParseVersion(MaximumFirmwareVersion, out int[] maximum) && CompareVersions(device, maximum) > 0)
            {
                Status = DeviceFirmwareVersion.Trim() + " > Maximum " + MaximumFirmwareVersion.Trim();
                return false;
            }

            Status = "Compatible";
            return true;
        }

        /// <summary>
        /// "1.2.3" (or "v1.2.3") to {1, 2, 3}. Blank or text without a leading number fails.
        /// </summary>
        private static bool TryParseVersion(string Version, out int[] Parts)
        {
            Parts = null;
            string text = (Version ?? "").Trim().TrimStart('v', 'V');
            if (text.Length == 0)
                return false;

            var parts = new List<int>();
            foreach (string part in text.Split('.'))
            {
                Match digits = Regex.Match(part.Trim(), @"^\d+");
                if (!digits.Success || !int.TryParse(digits.Value, out int value))
                    return false;
                parts.Add(value);
            }
            Parts = parts.ToArray();
            return true;
        }

        private static int CompareVersions(int[] First, int[] Second)
        {
            for (int i = 0; i < Math.Max(First.Length, Second.Length); i++)
            {
                int a = i < First.Length ? First[i] : 0;
                int b = i < Second.Length ? Second[i] : 0;
                if (a != b)
                    return a.CompareTo(b);
            }
            return 0;
        }

        /// <summary>
        /// A bootloader version can be updated when it reads as a version number. Otherwise the
        /// operator is told and false is returned.
        /// </summary>
        public static bool IsBootLoaderFirmwareVersionSupported(string BootLoaderVersion)
        {
            if (TryParseVersion(BootLoaderVersion, out int[] _))
                return true;

            string message = "Bootloader version '" + BootLoaderVersion + "' is not supported; the firmware cannot be updated.";
            LogFile.LogWarning(nameof(IsBootLoaderFirmwareVersionSupported), message, Display: true);
            return false;
        }

        /// <summary>
        /// True when the connected device is a bootloader. Otherwise the operator is asked whether
        /// to look for the bootloader again; AuthorizeSelection carries the answer (true = retry).
        /// </summary>
        public static bool IsDeviceBootLoader(DeviceType Device, out bool AuthorizeSelection)
        {
            AuthorizeSelection = false;
            if (Device == DeviceType.BOOTLOADER_SAME70 || Device == DeviceType.BOOTLOADER_STM32)
                return true;

            string message = "Device '" + Device + "' is connected instead of a Bootloader." + Environment.NewLine + Environment.NewLine +
                             "Put the device in Bootloader mode and select YES to look for the Bootloader again, or NO to cancel.";
            LogFile.LogWarning(nameof(IsDeviceBootLoader), "Device '" + Device + "' is connected instead of a Bootloader.");
            AuthorizeSelection = AskYesNo(message, "Bootloader Not Detected");
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AskYesNo(string Message, string Title)
        {
            return MessageBox.Show(Message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        #endregion

        #region Communication ports

        /// <summary>
        /// The COM port ("COM5") named in the port name or, failing that, in the device caption
        /// ("USB Serial Device (COM5)"); "" when neither names one.
        /// </summary>
        public static string ExtractComPortFromNameOrCaption(string Name, string Caption)
        {
            foreach (string text in new[] { Name, Caption })
            {
                Match match = Regex.Match(text ?? "", @"COM\d+", RegexOptions.IgnoreCase);
                if (match.Success)
                    return match.Value.ToUpperInvariant();
            }
            return "";
        }

        /// <summary>
        /// Finds the port in the list of extended port names ("COM5: caption" or
        /// "caption (COM5)"); gives the short and the long name of the entry.
        /// </summary>
        public static bool ExtractCompareCommunicationPort(string ComPort, List<string> PortList, out string PortShortName, out string PortLongName)
        {
            PortShortName = "";
            PortLongName = "";
            if (string.IsNullOrEmpty(ComPort) || PortList == null)
                return false;

            foreach (string entry in PortList)
            {
                if (entry == null)
                    continue;
                if (entry.StartsWith(ComPort + ":", StringComparison.OrdinalIgnoreCase) ||
                    entry.IndexOf("(" + ComPort + ")", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    PortShortName = ComPort;
                    PortLongName = entry;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region User interface

        /// <summary>
        /// Colour of the user badge for an access level.
        /// </summary>
        public static Color GetColorForUser(UserInterfaceAccessLevel AccessLevel)
        {
            switch (AccessLevel)
            {
                case UserInterfaceAccessLevel.TECH: return Colors.RoyalBlue;
                case UserInterfaceAccessLevel.ADMIN: return Colors.DarkOrange;
                case UserInterfaceAccessLevel.FACTORY: return Colors.Red;
                default: return Colors.Green;
            }
        }

        /// <summary>
        /// Asks for a settings file to load; "" when none was chosen.
        /// </summary>
        public static string PromptForExistingINIFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Select the Settings File to Load",
                Filter = "Settings files (*.ini)|*.ini",
                DefaultExt = ".ini",
                CheckFileExists = true,
                InitialDirectory = CheckDir(UserDocumentsGUIFolder)
            };
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }

        /// <summary>
        /// Asks for a file to save the settings to; "" when none was chosen.
        /// </summary>
        public static string PromptForNewINIFile()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save the Settings to File",
                Filter = "Settings files (*.ini)|*.ini",
                DefaultExt = ".ini",
                OverwritePrompt = true,
                InitialDirectory = CheckDir(UserDocumentsGUIFolder)
            };
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }

        #endregion
    }
}
