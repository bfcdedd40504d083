using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using DiagnosticGui.Service.Abstract;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Firmware update of the connected device. The check downloads the manifest and the firmware
    /// images it lists (Online; Local uses the cached images only), then extracts the newest
    /// cached archive for the device when it is newer than the device's firmware. The install
    /// hands the extracted encrypted firmware file to the Firmware page, where the update runs.
    /// </summary>
    public class UpdateService : IUpdateService, IActivityNotifier, IInitialize
    {
        private readonly ICommunicationService communicationService;
        private readonly IApplicationService applicationService;
        private UpdateMode updateMode = UpdateMode.Online;
        private string upgradeFilename;

        public UpdateService(ICommunicationService communicationService, IApplicationService applicationService)
        {
            this.communicationService = communicationService;
            this.applicationService = applicationService;
        }

        public EventHandler<string> OnUpdate { get; set; }

        public EventHandler UpdateDetected { get; set; }

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }

        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public Version CurrentVersion { get; private set; }

        public Version UpdateVersion { get; private set; }

        /// <summary>
        /// Takes the UpdateMode when one is given and returns the mode in use.
        /// </summary>
        public object Initialize(params object[] parameters)
        {
            if (parameters != null && parameters.Length > 0 && parameters[0] is UpdateMode mode)
            {
                updateMode = mode;
            }

            return updateMode;
        }

        public Task CheckForUpdates(CancellationToken token)
        {
            return Task.Run(() =>
            {
                UpdateVersion = null;
                upgradeFilename = string.Empty;
                ActivityHandler?.Invoke(this, new ActivityArgs(true, true));
                // A failed download stays at the front of the later messages.
                var failure = string.Empty;
                try
                {
                    if (updateMode == UpdateMode.Online)
                    {
                        Report("Downloading the firmware manifest from " + WebDownload.ManifestUrl + " ..");
                        var result = new WebDownload().Download();
                        if (result != WebDownload.WebDownloadResult.OK)
                        {
                            Report(failure = "Unable to download the firmware (" + result + "), the cached firmware is used. ");
                        }
                    }

                    token.ThrowIfCancellationRequested();

                    var communication = communicationService.Communication;
                    var deviceType = clsGlobals.DeviceType;
                    if (communication == null || !communication.IsConnected || deviceType == DeviceType.NONE ||
                        string.IsNullOrEmpty(communication.msDefaultFirmwareVersion))
                    {
                        Report(failure + "No device connected, connect the device to check its firmware.");
                        return;
                    }

                    var extractor = new ExtractorUpdater();
                    upgradeFilename = extractor.Extract(deviceType.ToString(), communication.msDefaultFirmwareVersion);
                    CurrentVersion = extractor.CurrentVersion;
                    if (string.IsNullOrEmpty(upgradeFilename))
                    {
                        Report(failure + $"{deviceType} firmware {communication.msDefaultFirmwareVersion} is up to date (newest available: {extractor.AvailableVersion}).");
                        return;
                    }

                    UpdateVersion = extractor.AvailableVersion;
                    Report(failure + $"{deviceType} firmware {UpdateVersion} is available (device: {communication.msDefaultFirmwareVersion}). OK selects it for the firmware update.");
                    UpdateDetected?.Invoke(this, EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                    Report("Update check cancelled.");
                }
                catch (Exception ex)
                {
                    LogFile.LogError(nameof(CheckForUpdates), "Error Checking for Firmware Updates", ex);
                    Report("Error checking for firmware updates: " + ex.Message);
                }
                finally
                {
                    ActivityHandler?.Invoke(this, new ActivityArgs(false));
                }
            }, token);
        }

        /// <summary>
        /// Selects the extracted firmware file on the Firmware page; the update itself is started
        /// there, against the bootloader. Afterwards no update is pending.
        /// </summary>
        public Task InstallUpdate(CancellationToken token)
        {
            return Task.Run(() =>
            {
                if (UpdateVersion == null || !clsConfig.IsFileValid(upgradeFilename))
                {
                    Report("No firmware update to install.");
                    return;
                }

                applicationService.FirmwareEncryptedFileDetails.FilePath = upgradeFilename;
                Report($"Firmware {UpdateVersion} is selected on the Firmware page: {upgradeFilename}. Start the update there.");
                UpdateVersion = null;
            }, token);
        }

        private void Report(string message)
        {
            OnUpdate?.Invoke(this, message);
        }
    }
}
