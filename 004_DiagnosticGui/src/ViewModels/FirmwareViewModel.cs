/*
 * Drives the firmware update screen: an eleven-entry LED checklist, connect and disconnect,
 * firmware file selection, and begin, pause and cancel commands that call the firmware transfer
 * controller. After construction, the LED colours here change only through the
 * LedStateChangedEvent and LedStateResetEvent subscriptions, so whichever code publishes those
 * events drives the checklist. An LED updated by index becomes the current LED, and later CURRENT
 * updates recolour that same entry. The connection-dependent commands observe ConnectionDetails
 * flags, and their CanExecute callbacks also copy the connection flag into this view model's
 * IsConnected. Other commands open the log or firmware folder, list COM ports, apply serial
 * timeouts and send a reset request to the meter.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using DiagnosticGui.Events;
using DiagnosticGui.Events.EventArgs;
using LogFile = Diagnostic.Common.Logging.LogFile;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Commands;
using Prism.Events;

namespace DiagnosticGui.ViewModels
{
    public class FirmwareViewModel : FileInputNavigationViewModelBase
    {
        // Services
        private readonly IRecordOperationsService recordOperationsService;
        private readonly IResourceUtil resourceUtil;
        /// <summary>
        /// Runs the firmware transfer; Begin, Pause and Cancel map one-to-one onto the three update
        /// commands.
        /// </summary>
        private readonly ITransferController<FirmwareViewModel> firmwareUpdateController;
        private readonly ICommunicationService communicationService;
        private readonly IDataService dataService;
        private readonly IEventAggregator eventAggregator;

        // LEDs
        public ObservableCollection<LedDetails> Leds { get; }

        /// <summary>
        /// Loaded from the theme at construction; used for unlit LEDs and for any state that
        /// GetColor does not recognise.
        /// </summary>
        private Color offColor;

        private Color failColor = Colors.OrangeRed;
        private Color idleColor = Colors.Yellow;
        private Color onColor = Colors.LimeGreen;

        /// <summary>
        /// Index of the LED most recently set by an explicit index; CURRENT updates recolour this
        /// entry. It starts at 0 and OnReset sets it back to 0.
        /// </summary>
        private int currentLed;

        // Flags
        private bool isConnected;

        // Interactions
        public bool IsConnected
        {
            get => isConnected;
            set => SetProperty(ref isConnected, value);
        }

        public ICommand SelectFirmwareCommand { get; }
        public ICommand ViewFirmwareCommand { get; }
        public ICommand ViewLogCommand { get; }
        public ICommand PrintComPortCommand { get; }
        public ICommand ResetMeterCommand { get; }
        public ICommand ConnectCommand { get; }
        public ICommand DisconnectCommand { get; }
        public ICommand BeginUpdateCommand { get; }
        public ICommand PauseUpdateCommand { get; }
        public ICommand CancelUpdateCommand { get; }
        public ICommand TimeoutChangedCommand { get; }

        protected override IFilePathViewModel Details => ApplicationService.FirmwareFileDetails;

        /// <summary>
        /// Uses the file dialog's "description|pattern" format, which limits selection to .enc
        /// files.
        /// </summary>
        protected override string Filter => "Excel Firmware Attribute Database files (*.enc)|*.enc";

        protected override string Extension => "*.enc";

        protected override string Message => "Select the Bootloader Attribute Database to Load";

        public FirmwareViewModel(IEventAggregator eventAggregator, IDataService dataService,
            IRecordOperationsService recordOperationsService,
            IApplicationService applicationService, IUserMessageService userMessageService, IWindowService windowService, IResourceUtil resourceUtil, ITransferController<FirmwareViewModel> firmwareUpdateController, ICommunicationService communicationService) : base(applicationService, userMessageService, windowService)
        {
            this.recordOperationsService = recordOperationsService;
            this.resourceUtil = resourceUtil;
            this.firmwareUpdateController = firmwareUpdateController;
            this.communicationService = communicationService;
            this.dataService = dataService;
            this.eventAggregator = eventAggregator;

            // Reads the brush colour from the theme resource so that the unlit colour follows the
            // application theme instead of a fixed value.
            offColor = XamlUtil.FindResource<SolidColorBrush>("MaterialDesignTextFieldBoxHoverBackground")
                .Color;

            // Each entry's position is the index that OnLedStateChanged gets by casting a
            // FirmwareLed value to int, so reordering or inserting entries changes which label a
            // given value lights.
            Leds = new ObservableCollection<LedDetails>
            {
                new LedDetails {Label = "Detect USB BootLoader", LedColor = offColor},
                new LedDetails {Label = "Initialize Attribute Database", LedColor = offColor},
                new LedDetails {Label = "COM Hardware Valid", LedColor = offColor},
                new LedDetails {Label = "Initialize Communications", LedColor = offColor},
                new LedDetails {Label = "BootLoader Mode Detected", LedColor = offColor},
                new LedDetails {Label = "Read Device Configuration", LedColor = offColor},
                new LedDetails {Label = "Load Encrypted Firmware", LedColor = offColor},
                new LedDetails {Label = "Initialize Encrypted Burn", LedColor = offColor},
                new LedDetails {Label = "Process Firmware Packets", LedColor = offColor},
                new LedDetails {Label = "Verify Firmware Signature", LedColor = offColor},
                new LedDetails {Label = "Firmware Update Complete", LedColor = offColor}
            };

            // Both handlers mutate Leds and currentLed, and these subscriptions are the only path
            // here by which the update process reports progress to the checklist.
            eventAggregator.GetEvent<LedStateChangedEvent>().Subscribe(OnLedStateChanged);
            eventAggregator.GetEvent<LedStateResetEvent>().Subscribe(OnReset);

            ViewLogCommand = new AsyncCommand(OnViewLog);
            PrintComPortCommand = new AsyncCommand(OnPrintComPort);
            ResetMeterCommand = new AsyncCommand(OnResetMeter);
            // Besides deciding that Connect is enabled only while disconnected, the CanExecute
            // delegate refreshes IsConnected as a side effect, so the bound property updates
            // whenever the command is re-queried.
            ConnectCommand = new AsyncCommand(
                OnConnect,
                () =>
                {
                    IsConnected = ApplicationService.ConnectionDetails.IsConnected;
                    return ApplicationService.ConnectionDetails.IsDisconnected;
                },
                this).ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);

            // Mirrors ConnectCommand: it also refreshes IsConnected, but it is enabled only while
            // connected and observes IsConnected instead of IsDisconnected.
            DisconnectCommand = new AsyncCommand(
                OnDisconnect,
                () =>
                {
                    IsConnected = ApplicationService.ConnectionDetails.IsConnected;
                    return ApplicationService.ConnectionDetails.IsConnected;
                },
                this).ObservesProperty(() => ApplicationService.ConnectionDetails.IsConnected);

            SelectFirmwareCommand = new AsyncCommand(OnSelectFirmware);
            ViewFirmwareCommand = new DelegateCommand(OnViewFirmwareFolder);

            // Begin, pause and cancel share one condition and are all disabled until a connection
            // exists, so none of them runs against a closed link.
            BeginUpdateCommand = new AsyncCommand(OnBeginUpdate,
                () => ApplicationService.ConnectionDetails.IsConnected, this).ObservesProperty(() =>
                ApplicationService.ConnectionDetails.IsConnected);

            PauseUpdateCommand = new AsyncCommand(OnPauseUpdate,
                () => ApplicationService.ConnectionDetails.IsConnected, this).ObservesProperty(() =>
                ApplicationService.ConnectionDetails.IsConnected);

            CancelUpdateCommand = new AsyncCommand(OnCancelUpdate,
                () => ApplicationService.ConnectionDetails.IsConnected, this).ObservesProperty(() =>
                ApplicationService.ConnectionDetails.IsConnected);

            TimeoutChangedCommand = new DelegateCommand(OnTimeoutChanged);
        }

        private Task OnBeginUpdate()
        {
            // The status bar follows the update's activity and progress.
            eventAggregator.GetEvent<ActivityNotifierEvent>().Publish(firmwareUpdateController);
            // Returns the controller's own task, so the command remains busy for the whole
            // transfer.
            return firmwareUpdateController.Begin();
        }

        private Task OnPauseUpdate()
        {
            return firmwareUpdateController.Pause();
        }

        private Task OnCancelUpdate()
        {
            return firmwareUpdateController.Cancel();
        }

        private void OnViewFirmwareFolder()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);

            // Opens the folder that holds the selected encrypted firmware file; if that folder
            // does not exist, the user sees the folder-error message instead of a shell window.
            string path = Path.GetDirectoryName(ApplicationService.FirmwareEncryptedFileDetails.FilePath);

            if (Directory.Exists(path))
            {
                clsConfig.ShellFile(path);
            }
            else
            {
                UserMessageService.ShowFolderDoesNotExist(path, "Folder Error: " + path);
            }
        }

        private Task OnSelectFirmware()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);

            // Logs the path and shows the file info only when SelectExistingFile returns true;
            // otherwise nothing else happens. The work is synchronous, so a completed task is
            // returned.
            if (recordOperationsService.SelectExistingFile(FileTypeEnum.FIRMWARE_ENCRYPTED_FILE))
            {
                LogFile.LogInfo(
                    "Saving Path to Selected Encrypted Firmware File: " + ApplicationService.FirmwareEncryptedFileDetails.FilePath);
                resourceUtil.ShowFileInfo(ApplicationService.FirmwareEncryptedFileDetails.FilePath,
                    "Selected Encrypted Firmware");
            }

            return Task.CompletedTask;
        }

        private Task OnConnect()
        {
            // CancellationToken.None means nothing on this screen can cancel the connection
            // attempt.
            return communicationService.ConnectFirmware(CancellationToken.None);
        }

        private async Task OnDisconnect()
        {
            clsConfig.OutputFunction(MethodBase.GetCurrentMethod().Name);
            await communicationService.Disconnect(CancellationToken.None);
        }

        private void OnTimeoutChanged()
        {
            if (communicationService.Communication?.SerialPort != null)
            {
                // The timeouts are entered in seconds and converted to SerialPort's milliseconds,
                // so 5 seconds becomes 5000, and the int cast drops fractional milliseconds.
                // Nothing changes when there is no communication object or serial port yet.
                communicationService.Communication.SerialPort.ReadTimeout = (int)TimeSpan.FromSeconds(ApplicationService.ConnectionDetails.ReadTimeout).TotalMilliseconds;
                communicationService.Communication.SerialPort.WriteTimeout = (int)TimeSpan.FromSeconds(ApplicationService.ConnectionDetails.WriteTimeout).TotalMilliseconds;
            }
        }

        private Task OnPrintComPort()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                clsConfig.OutputFunction(function);
                // Only the display side effect is wanted, so the returned port list is discarded.
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out _);
            });
        }

        private Task OnViewLog()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                clsConfig.OutputFunction(function);
                ApplicationService.ViewFile(FileTypeEnum.APPLICATION_LOG_FILE);
            });
        }

        private Task OnResetMeter()
        {
            string function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Requests a reset by writing "1" to the ResetRequest attribute. A false
                    // result only logs a warning, while an exception logs and also shows a message
                    // box.
                    DataField dataField = new DataField("ResetRequest");
                    string value = "1";

                    if (!dataService.WriteAttribute(dataField, value, false, out ProtocolMsgType _))
                    {
                        LogFile.LogWarning(function, "Unable to reset ");
                    }
                }
                catch (Exception exception)
                {

                    LogFile.LogWarning(function, "Unable to reset " + exception);
                    System.Windows.MessageBox.Show("Function not supported in this configuration", "Error trying to reset the meter");
                }


            });
        }

        private void OnLedStateChanged(LedStateChangedDetails details)
        {
            // CURRENT recolours the last indexed LED without moving the index; for example, after
            // LED 8 is set ON, a CURRENT ERROR update turns entry 8 OrangeRed.
            if (details.Led == FirmwareLed.CURRENT)
            {
                Leds[currentLed].LedColor = GetColor(details.State);
            }
            else if ((int)details.Led < Leds.Count)
            {
                // Values at or beyond Leds.Count are skipped by the check above; an index inside
                // the list becomes the new current LED before it is coloured.
                currentLed = (int)details.Led;
                Leds[(int)details.Led].LedColor = GetColor(details.State);
            }
        }

        private void OnReset()
        {
            // Every LED is turned off before the first one is lit, so no colour from a previous
            // run remains.
            foreach (LedDetails led in Leds)
            {
                led.LedColor = offColor;
            }

            currentLed = 0;
            // Leaves entry 0 yellow, so a fresh run starts with the first step shown as idle.
            Leds[currentLed].LedColor = GetColor(FirmwareLedState.IDLE);
        }

        private Color GetColor(FirmwareLedState state)
        {
            // Maps OFF to the theme colour, IDLE to yellow, ON to lime green and ERROR to
            // orange-red; any other value falls back to the off colour.
            switch (state)
            {
                case FirmwareLedState.OFF:
                    return offColor;

                case FirmwareLedState.IDLE:
                    return Colors.Yellow;

                case FirmwareLedState.ON:
                    return Colors.LimeGreen;

                case FirmwareLedState.ERROR:
                    return Colors.OrangeRed;

                default:
                    return offColor;
            }
        }
    }
}
