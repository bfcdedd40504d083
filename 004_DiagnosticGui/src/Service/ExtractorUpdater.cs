/*
 * Picks the highest-versioned firmware zip for a device from the Diagnostic_GUI application data
 * folder and unpacks it there when it is newer than the device's own version. Extract parses the
 * device's version first, because FindMatchingFileNames reads CurrentVersion to decide whether a
 * version-1 SYSTEM_1000 may only see v1 archives. Each archive's version comes from the text
 * between "__v" and ".zip" in its file name, parsed by ExtractVersionFromString. The result is the
 * path of the extracted encrypted hex file, or an empty string when nothing matched, no newer
 * version exists or any step threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Diagnostic.Common;
using Diagnostic.Common.Logging;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Extracts the newest cached firmware archive for a device.
    /// </summary>
    public class ExtractorUpdater
    {
        /// <summary>
        /// Full folder path ending in a directory separator; both the zip search and every
        /// extraction target are resolved against it.
        /// </summary>
        private string _workingDirectory;

        private Version currentVersion;
        /// <summary>
        /// Set to 0.0.0 when no archive matches, otherwise to the version of the archive Extract
        /// chose.
        /// </summary>
        private Version availableVersion;
        private string updateFilename;

        public Version CurrentVersion
        {
            get { return currentVersion; }
            private set { currentVersion = value; }
        }

        public Version AvailableVersion
        {
            get { return availableVersion; }
            private set { availableVersion = value; }
        }

        public string UpdateFilename
        {
            get { return updateFilename; }
            private set { updateFilename = value; }
        }

        public ExtractorUpdater()

        {
            _workingDirectory = Path.Combine(clsConfig.ApplicationDataFolder, "Diagnostic_GUI") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Extracts the cached firmware archive for the device if it is newer than the current version.
        /// </summary>
        /// <param name="sDeviceName">Name of the device type.</param>
        /// <param name="currentVersionString">Firmware version currently on the device.</param>
        /// <param name="bSkipVersionCheck">Extract even if the cached version is not newer.</param>
        /// <returns>Path of the encrypted upgrade file, or an empty string.</returns>
        public string Extract(string sDeviceName, string currentVersionString, bool bSkipVersionCheck = false)
        {
            string currentMethod = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Must run before FindMatchingFileNames, which reads CurrentVersion.Major; an
                // unparseable string throws here and the catch returns "".
                CurrentVersion = ExtractVersionFromString(currentVersionString);

                var result = FindMatchingFileNames(sDeviceName);

                var fileDeviceFound = "";
                if (result.Count > 0)
                {
                    var split = new string[] { "__v", ".zip" };
                    // For ".../SYSTEM_1000__v1.10.2.zip", splitting on "__v" and ".zip" leaves
                    // "1.10.2" at index 1, parsed as Version 1.10.2, so ordering is numeric
                    // (1.10.2 after 1.9.0) and Last() takes the highest.
                    fileDeviceFound = result.OrderBy(name => ExtractVersionFromString(name.Split(split, StringSplitOptions.None)[1])).Last();
                    
                    var version = fileDeviceFound.Split(split, StringSplitOptions.None);
                    AvailableVersion = ExtractVersionFromString(version[1]);
                }
                else
                {
                    // With no matching archive nothing is extracted and the caller gets an empty
                    // path.
                    AvailableVersion = new Version(0, 0, 0);
                    LogFile.LogWarning(currentMethod, ": No firmware available on server.");
                    return "";
                }


                var data = false;
                // A current version of exactly 255.255.255 forces extraction regardless of the
                // comparison below.
                if (CurrentVersion == new Version(255, 255, 255))
                    data = true;


                var upgradeFilename = string.Empty;
                // Extraction happens when the cached version is strictly greater, when the caller
                // skips the check, or in the 255.255.255 case; an equal version only logs the
                // warning below and returns "".
                if (AvailableVersion > CurrentVersion || bSkipVersionCheck || data)
                {
                    // Normalised to a full path with a trailing separator so the prefix test below
                    // cannot accept a sibling folder whose name merely starts the same, such as
                    // "Diagnostic_GUI2".
                    var baseFolder = Path.GetFullPath(_workingDirectory);
                    if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        baseFolder += Path.DirectorySeparatorChar;

                    // fileDeviceFound is already a full path from Directory.GetFiles, so
                    // Path.Combine returns it unchanged.
                    using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(_workingDirectory, fileDeviceFound)))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            var dirname = Path.GetFullPath(Path.Combine(_workingDirectory, entry.FullName));
                            // Entries whose resolved path lands outside the working folder, for
                            // example names with ".." segments, are logged and not extracted.
                            if (!dirname.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                LogFile.LogWarning(currentMethod, ": Skipped archive entry outside the working folder: " + entry.FullName);
                                continue;
                            }
                            // The parent folder is created first; directory entries have an empty
                            // Name and stop here once their folder exists.
                            Directory.CreateDirectory(Path.GetDirectoryName(dirname));
                            if (string.IsNullOrEmpty(entry.Name))
                                continue;
                            // Existing files with the same name are overwritten.
                            entry.ExtractToFile(dirname, true);

                            // If several entries match, the last one in archive order becomes the
                            // returned path.
                            if (entry.FullName.Contains("bin.encrypted.hex"))
                            {
                                upgradeFilename = Path.Combine(_workingDirectory, entry.FullName);
                            }
                        }
                    }
                    LogFile.LogInfo(currentMethod, ": Extracted " + fileDeviceFound + " from cached download.  Extracted to AppData.  Encrypted upgrade filename = " + upgradeFilename);
                }
                else
                {
                    LogFile.LogWarning("WARNING: An upgrade was attempted, but the cached upgrade version, " + AvailableVersion.ToString()
                        + ", was less than or equal to the current device version, " + currentVersionString + ".");
                }
                return upgradeFilename;
            }
            catch
            {
                // Every exception in Extract ends here, including IO errors or a missing folder,
                // with this same message and an empty result.
                LogFile.LogWarning(currentMethod, ": Could not determine version string from file name!");
                return "";
            }
        }

        /// <summary>
        /// Builds a version from the first three parts of a version string.
        /// </summary>
        /// <param name="version">Version string.</param>
        /// <returns></returns>
        private Version ExtractVersionFromString(string version)
        {
            // Splits on ".", "_" and ".zip" and keeps the first three pieces, so "2.1.0_beta"
            // becomes 2.1.0; a string yielding only one piece makes the Version constructor throw.
            var split = new string[] { ".", ".", "_", ".zip" };
            var versionSplit = version.Split(split, StringSplitOptions.None);
            return new Version(string.Join(".", (versionSplit.Take(3)).ToArray()));
        }

        /// <summary>
        /// Finds the cached archives whose names contain the device name.
        /// </summary>
        /// <param name="deviceName">Name of the device type.</param>
        /// <returns></returns>
        private List<string> FindMatchingFileNames(string deviceName)
        {
            var result = new List<string>();
            // Directory.GetFiles throws if the folder does not exist, which Extract's catch turns
            // into "".
            var files = Directory.GetFiles(_workingDirectory, "*.zip").ToList();

            // For a SYSTEM_1000 (name compared ignoring case) whose current major version is 1,
            // only paths containing "__v1." (case-sensitive) qualify, so such a device is offered
            // only version-1 firmware.
            if (this.CurrentVersion.Major == 1 && deviceName.Equals(Diagnostic.Common.Constants.DeviceType.SYSTEM_1000.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                result = (from f in files where f.ToLower().Contains(deviceName.ToLower()) && f.Contains("__v1.") select f).ToList();
            }
            else
            {
                // The device name is matched against the whole lower-cased path, not just the file
                // name.
                result = (from f in files where f.ToLower().Contains(deviceName.ToLower()) select f).ToList();
            }

            return result;
        }
        
    }
}
