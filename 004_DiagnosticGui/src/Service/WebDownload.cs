using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using System;
using System.IO;
using System.Net;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Downloads the firmware manifest and any firmware images not yet cached locally.
    /// </summary>
    public class WebDownload
    {
        /// <summary>
        /// Numeric values are fixed explicitly, so callers may rely on OK being 0.
        /// </summary>
        public enum WebDownloadResult
        {
            OK = 0,
            MULTI_THREAD_ERROR = 1, // More than one simultaneous call to download made
            ERROR = 2               // General errror
        }

        /// <summary>
        /// Address of the manifest: [Update] ManifestUrl in the settings file, or the placeholder.
        /// </summary>
        public static string ManifestUrl => clsConfig.ReadINIValue("Update", "ManifestUrl", clsConfig.GetApplicationIniFilePath(), "https://firmware.example/latest.txt");

        /// <summary>
        /// Downloads the manifest and the firmware images it lists.
        /// </summary>
        /// <returns>OK, ERROR, or MULTI_THREAD_ERROR when more than one download runs at once.</returns>
        public WebDownloadResult Download()
        {
            var webClient = new WebClient();

            // Make the folder if it doesnt exist
            string folder = Path.Combine(clsConfig.ApplicationDataFolder, "Diagnostic_GUI");
            string manifest_file = Path.Combine(folder, "manifest.ini");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Make the manifest file just so that the read doesnt fail
            if (!File.Exists(manifest_file))
            {
                File.Create(manifest_file).Close();
            }

            // Now get the manifest.
            try
            {
                // The manifest is overwritten on every call. If it fails, no firmware images are
                // fetched.
                webClient.DownloadFile(new Uri(ManifestUrl), manifest_file);
            }
            catch (System.Net.WebException ex)
            {
                LogFile.LogError("Download", "Error during download of manifest file.", ex);
                return WebDownloadResult.ERROR;
            }
            catch (System.NotSupportedException) // Multiple calls through the threads
            {
                // Returned without logging, unlike the other failures.
                return WebDownloadResult.MULTI_THREAD_ERROR;
            }
            catch (Exception ex)
            {
                LogFile.LogError("Download", "General error during download of mainfest file.", ex);
                return WebDownloadResult.ERROR;
            }


            //------------------------------------------------------------------------------------------------
            // Using the newly downloaded manificeast, determine what we need to have as an available image
            // And download it.
            //------------------------------------------------------------------------------------------------
            for (DeviceType deviceType = DeviceType.SYSTEM_1000;
                deviceType < (DeviceType)Enum.GetValues(typeof(DeviceType)).Length;
                deviceType++)
            {
                // Each device type reads the FIRMWARE key from the section named after it. The
                // loop covers every type only if the enum values run contiguously from SYSTEM_1000
                // up to the value count.
                var downloadItem = clsConfig.ReadINIValue(deviceType.ToString(),
                    "FIRMWARE", manifest_file);

                // File path for the file that is stored in appdata for that download item.
                var localPath = Path.Combine(folder, System.IO.Path.GetFileName(downloadItem));


                // An image already cached under the same file name is never fetched again, so a
                // new release needs a new file name. An empty entry is skipped.
                if (downloadItem != "" && !File.Exists(localPath))
                {
                    try
                    {
                        webClient.DownloadFile(new Uri(downloadItem), localPath);
                        LogFile.LogInfo("Downloaded " + downloadItem + " from internet.");
                    }
                    catch (Exception ex)
                    {
                        LogFile.LogError("Download", "Error during download of file " +
                            localPath + " from " + downloadItem + ".", ex);
                        // The first failed image stops the remaining device types from being
                        // downloaded.
                        return WebDownloadResult.ERROR;
                    }
                }
            }
            return WebDownloadResult.OK;
        }

    }
}
