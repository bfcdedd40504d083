/*
 * Connects the diagnostic GUI to a device over USB, over serial or through a user-chosen COM port,
 * and disconnects it again. The public Connect* entry points first find a port, by a WMI Plug and
 * Play scan, by a MAC ID probe on each COM port, or by a selection dialog. They store that port in
 * applicationService.ConnectionDetails and then call Connect, which opens the link, loads the
 * attribute database, checks the device type and copies device attributes into the application's
 * detail objects. Once its port and baud checks pass, every outcome of Connect goes through
 * FinishConnect, which disconnects on failure and publishes CONNECTED or DISCONNECTED. State is
 * shared through applicationService, dataService, static clsGlobals fields and private flags,
 * which ConnectDetect reads after ConnectUsb and ConnectSerial return.
 */
using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using DiagnosticGui.Constants;
using DiagnosticGui.Events;
using DiagnosticGui.Events.EventArgs;
using DiagnosticGui.Service.Abstract;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
    public class CommunicationService : ICommunicationService
    {
        /// <summary>
        /// Backing field for Communication. ConnectFirmware reads it directly; everything else goes
        /// through the property.
        /// </summary>
        IDeviceCommunication communication;

        public IDeviceCommunication Communication
        {
            get { return this.communication; }
            // Every assignment, including the one Connect makes from the factory, also hands the
            // new link to dataService, so later attribute reads go over it.
            set
            {
                this.communication = value;
                this.dataService.SetCurrentConnection(value);
            }
        }

        /// <summary>
        /// Becomes true only after ConnectFirmware's call to Connect succeeds. Disconnect and the
        /// meter connect paths set it back to false.
        /// </summary>
        public bool IsBootLoaderActive { get; private set; }
        /// <summary>
        /// Connect ends by setting this to port and baud text, for example "COM3/115200", replacing
        /// the value the link supplied.
        /// </summary>
        public string CommunicationInfo { get; private set; }

        private readonly IUserMessageService userMessageService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IEventAggregator eventAggregator;
        private readonly IApplicationService applicationService;
        private readonly IDataService dataService;
        private readonly IDemandLoaderServices demandLoaderServices;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        private readonly ICommandLineService commandLineService;
        private readonly IWindowService windowService;

        /// <summary>
        /// Set true when a connect attempt fails after a port was found, and read by ConnectDetect
        /// to report ERROR_LOADING_MPE_ATTRIBUTE_DB. Disconnect clears it, and a failed Connect
        /// runs Disconnect, so callers set it only after Connect has returned.
        /// </summary>
        private bool m_bUSBMeterConnectionAttemptError;
        /// <summary>
        /// Reset before each USB port search in ConnectUsb. ConnectSelect and ConnectDetect check
        /// it to report a detected bootloader.
        /// </summary>
        private bool m_bUSBMeterConnectionAttemptBootloaderCancel;
        /// <summary>
        /// Reset before each bootloader port search in ConnectFirmware and checked there when no
        /// port could be located.
        /// </summary>
        private bool m_bBootloaderConnectionAttemptUSBMPECancel;
        /// <summary>
        /// True only while ConnectDetect runs. It makes Connect choose the spreadsheet path from
        /// the auto-detect INI for the current device type, and in Simulation mode ask for a device
        /// name first.
        /// </summary>
        private bool isAutoDetect;

        public CommunicationService(IUserMessageService userMessageService, IAccessLevelService accessLevelService, IEventAggregator eventAggregator, IApplicationService applicationService, IDataService dataService, IDemandLoaderServices demandLoaderServices, ICommandLineService commandLineService, IWindowService windowService)
        {
            this.userMessageService = userMessageService;
            this.accessLevelService = accessLevelService;
            this.eventAggregator = eventAggregator;
            this.applicationService = applicationService;
            this.dataService = dataService;
            this.demandLoaderServices = demandLoaderServices;
            // The application service must also implement the notifier interface. If it does not,
            // this cast throws and construction fails.
            applicationNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
            this.commandLineService = commandLineService;
            this.windowService = windowService;
        }

        /// <summary>
        /// Connects with the port and baud rate already stored in ConnectionDetails. A missing port
        /// or a bad baud rate returns false at once, without disconnecting. After that, every exit
        /// goes through FinishConnect. When isBootLoader is set, it also advances the firmware tab
        /// LEDs and loads the firmware file instead of the attributes file.
        /// </summary>
        public async Task<bool> Connect(CancellationToken token, bool isBootLoader)
        {
            string sFunctionName = MethodBase.GetCurrentMethod().Name;

            clsConfig.OutputFunction(sFunctionName);
            bool boolReturn = false;
            // The parsed value is used to open the port. A result of 0 and text that is not
            // numeric are both rejected below with the same message.
            int iValidBaudRate = clsConfig.ReturnValidInt(applicationService.ConnectionDetails.BaudRate);
            // An empty Port reaches this check when a USB search found a device but no COM number.
            // The user then sees "Select Com Port", and the caller records a failed attempt.
            if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
            {
                userMessageService.ShowAndLogMessage("Error: Select Com Port", "Diagnostic GUI: " + sFunctionName);
                return false;
            }
            if (iValidBaudRate == 0)
            {
                userMessageService.ShowAndLogMessage("Error: Select Baud Rate", "Diagnostic GUI: " + sFunctionName);
                return false;
            }
            if (!clsConfig.IsNumeric(applicationService.ConnectionDetails.BaudRate))
            {
                userMessageService.ShowAndLogMessage("Error: Select Baud Rate", "Diagnostic GUI: " + sFunctionName);
                return false;
            }
            // The bootloader path accepts only 115200. ConnectSerial and ConnectSelect default an
            // empty baud rate to this same text.
            if (isBootLoader && iValidBaudRate != 115200)
            {
                userMessageService.ShowAndLogMessage("Error: Invalid Bootloader Baud Rate: " + iValidBaudRate, "Diagnostic GUI: " + sFunctionName);
                return false;
            }

            try
            {
                // applicationService also acts as the factory for the link. The cast throws if it
                // is not one, and the catch at the end turns that into a failed connect. Assigning
                // through the property also updates dataService.
                Communication = await ((IFactory<Task<IDeviceCommunication>>)applicationService).GetInstance();

                // In Simulation mode the database is loaded before the port is opened, using the
                // firmware or attributes path depending on isBootLoader.
                if (applicationService.ConnectionDetails.Mode == Mode.Simulation)
                {
                    if (isAutoDetect)
                    {
                        // The busy indicator is cleared while the device name dialog is open and
                        // set again afterwards. A cancelled or unknown name ends the connect as
                        // failed.
                        UiServices.ClearBusyState();
                        if (!ProcessSimDevice()) { return await FinishConnect(false, token); }
                        UiServices.SetBusyState();
                        // ProcessSimDevice has just set clsGlobals.DeviceType, so the INI lookup
                        // can pick the spreadsheet for that type before it is loaded below. The
                        // returned bool is not checked.
                        await LoadSpreadsheets(isBootLoader, token);
                    }

                    string sSpreadsheetFilePath = isBootLoader
                        ? applicationService.FirmwareFileDetails.FilePath
                        : applicationService.AttributesFileDetails.FilePath;
                    // The firmware version passed here is whatever DeviceDetails still holds at
                    // this point, before the device has been read.
                    await demandLoaderServices.Load((ILoader)dataService, sSpreadsheetFilePath, applicationService.DeviceDetails.FirmwareVersion);
                }

                #region Communication Control - USB Bootloader and generic operations
                if (isBootLoader)
                {
                    // On the bootloader path the LEDs advance in this order: database, COM
                    // hardware, communications, bootloader mode, device configuration. Each
                    // failure sets the current LED to ERROR instead.
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.INITIALIZE_ATTRIBUTE_DATABASE, FirmwareLedState.ON));
                }
                /// Try to open the Communication Port.
                /// If opening the port fails, flag the error and close the connection.
                if (!Communication.OpenPort(applicationService.ConnectionDetails.Port, iValidBaudRate))
                {
                    // A port that cannot be opened lights the error LED. FinishConnect(false) then
                    // runs Disconnect, which also clears Port and LongPort.
                    if (isBootLoader)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    return await FinishConnect(false, token);
                }

                if (isBootLoader)
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.COM_HARDWARE_VALID, FirmwareLedState.ON));
                }
                /// Load the basic database and read the default data from the device:
                ///      MacID, Vendor ID, Firmware version, communications Info.
                /// The basic database comes from the chosen attribute database, loaded here when none is
                /// loaded yet (Simulation mode loads it when it builds its port).
                if (dataService.Database == null)
                    await demandLoaderServices.Load((ILoader)dataService, isBootLoader ? applicationService.FirmwareFileDetails.FilePath : applicationService.AttributesFileDetails.FilePath, applicationService.DeviceDetails.FirmwareVersion);
                // Loads the basic database for the firmware version DeviceDetails holds now. Only
                // after this is the link asked for its default data.
                await dataService.LoadBasicDatabase(applicationService.DeviceDetails.FirmwareVersion);
                // ReadDefaultData fills the link's default fields (MAC ID, vendor ID, firmware
                // version, serial number, model number, communications info) that are read further
                // down.
                if (!Communication.ReadDefaultData())
                {
                    if (isBootLoader)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    return await FinishConnect(false, token);
                }
                // Communications are confirmed at this point, so the third bootloader LED goes on.
                if (isBootLoader)
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.INITIALIZE_COMMUNICATIONS, FirmwareLedState.ON));
                }

                // Check the attribute database file path - in case of auto-detect parameters are different
                if (isAutoDetect)
                {
                    // This lookup runs after the default data has been read, so it uses the
                    // current clsGlobals.DeviceType. The file check below then tests whatever path
                    // it stored.
                    await LoadSpreadsheets(isBootLoader, token);
                }

                // The attributes file must exist even on the bootloader path. The firmware file is
                // checked next, and only for the bootloader.
                if (!clsConfig.IsFileValid(applicationService.AttributesFileDetails.FilePath))
                {
                    if (isBootLoader)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    userMessageService.ShowAndLogMessage("Error: Select Excel Database", "Diagnostic GUI: " + sFunctionName);
                    return await FinishConnect(false, token);
                }
                if (isBootLoader && !clsConfig.IsFileValid(applicationService.FirmwareFileDetails.FilePath))
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    userMessageService.ShowAndLogMessage("Error: Excel Database is not a valid file: " + applicationService.AttributesFileDetails.FilePath, "Diagnostic GUI: " + sFunctionName);
                    return await FinishConnect(false, token);
                }

                // Reset first so that a USB flag from an earlier connection does not carry over to
                // a serial one.
                clsGlobals.COMPortInUseIsUSB = false;
                if (Communication.IsCurrentCOMPortUSB())
                {
                    clsGlobals.COMPortInUseIsUSB = true;
                }

                // The bootloader path accepts only BOOTLOADER_SAME70. Any other type fails the
                // connect with the error LED and a logged error.
                if (isBootLoader)
                {
                    /// Check that the detected device is a bootloader.

                    if (clsGlobals.DeviceType != DeviceType.BOOTLOADER_SAME70)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                        // The blank warnings pad the log around the error line so it stands out.
                        LogFile.LogWarning("", false);
                        LogFile.LogWarning("", false);
                        LogFile.LogErrorNoException(sFunctionName, string.Format("Detected Device {0} is not a BootLoader!", clsGlobals.DeviceType), false);
                        LogFile.LogWarning("", false);
                        return await FinishConnect(false, token);
                    }

                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.BOOT_LOADER_MODE_DETECTED, FirmwareLedState.ON));
                }
                else if (!isBootLoader)
                {
                    /// Check that the detected device type is supported.
                    switch (clsGlobals.DeviceType)
                    {
                        // Any type in this list passes. BOOTLOADER_SAME70 is included, so a
                        // bootloader reached through a meter connect is accepted and is only
                        // logged by the device-specific switch below.
                        case DeviceType.SYSTEM_1000:
                        case DeviceType.COMMUNICATION_1000:
                        case DeviceType.COMMUNICATION_BOARD:
                        case DeviceType.F4600_BASE:
                        case DeviceType.F4600_HIGH:
                        case DeviceType.MAGNETIC_PLATFORM:
                        case DeviceType.MVP_UFM:
                        case DeviceType.BOOTLOADER_SAME70:
                        case DeviceType.ULTRASONIC_ANALOG_CPL_ONLY:
                        case DeviceType.ULTRASONIC_DIGITAL_CPL_ONLY:
                        case DeviceType.ULTRASONIC_ANALOG_DPL:
                        case DeviceType.ULTRASONIC_DIGITAL_DPL:
                        case DeviceType.SONIC_IN_A_PIPE_CPL_ONLY:
                        case DeviceType.SONIC_IN_A_PIPE_DPL:
                            break;
                        default:
                            // Any unlisted device type is logged with the same blank padding, and
                            // the connect fails.
                            LogFile.LogWarning("", false);
                            LogFile.LogWarning("", false);
                            LogFile.LogErrorNoException(sFunctionName, string.Format("Detected Device {0} is not supported at this time!", clsGlobals.DeviceType), false);
                            LogFile.LogWarning("", false);
                            return await FinishConnect(false, token);
                    }
                }
                // Only an accepted device rebuilds the menu.
                eventAggregator.GetEvent<DeviceDetectedEvent>().Publish(new Diagnostic.Common.Events.Args.DeviceTypeDetectedArgs(clsGlobals.DeviceType));
                // These are read from the link, not from DeviceDetails, so the reset that follows
                // does not touch them or the other link defaults used afterwards.
                var mpeVendorID = Communication.meDefaultVendorID;
                var msFirmwareVersion = Communication.msDefaultFirmwareVersion;
                CommunicationInfo = Communication.msDefaultCommunicationsInfo;
                // The serial number, pipe size, manufacturing data and the DeviceDetails fields
                // below are cleared, so nothing from an earlier device survives a read that fails
                // later.
                clsGlobals.DeviceSerialNumber = "";
                clsGlobals.DevicePipeSize = "";
                ManufacturingStep.InitializeManufacturingData(sFunctionName, applicationService.ManufacturingDetails);
                applicationService.DeviceDetails.MacId = string.Empty;
                applicationService.DeviceDetails.VendorId = 0;
                applicationService.DeviceDetails.DeviceType = 0;
                applicationService.DeviceDetails.FirmwareVersionLabel = "Firmware Version: ";
                applicationService.DeviceDetails.FirmwareVersion = string.Empty;
                applicationService.DeviceDetails.DaugtherCardVersion = string.Empty;
                // Overwrites the value just taken from the link. For port COM3 at "115200" this
                // gives "COM3/115200".
                CommunicationInfo = applicationService.ConnectionDetails.Port + "/" + applicationService.ConnectionDetails.BaudRate;

                // The log is built after the reset above, so it receives the empty firmware
                // version together with the port and baud text.
                clsGlobals.CommsLogInUse = new CommunicationsLog(applicationService.DeviceDetails.FirmwareVersion, CommunicationInfo, "Connect", userMessageService);
                applicationService.DeviceDetails.MacId = Communication.mbDefaultMacID.ToString();
                applicationService.DeviceDetails.VendorId = mpeVendorID;
                applicationService.DeviceDetails.DeviceType = clsGlobals.DeviceType;
                applicationService.DeviceDetails.FirmwareVersion = msFirmwareVersion;
                // The label array is indexed by the device type's integer value, so it needs an
                // entry at every type that can reach here. A missing index throws into the catch
                // at the end.
                applicationService.DeviceDetails.FirmwareVersionLabel = clsConfig.DeviceTypeFirmwareVersionLabels[(int)clsGlobals.DeviceType];
                applicationService.DeviceDetails.SerialNumber = Communication.msDefaultSerialNumber;
                applicationService.DeviceDetails.ModelNumber = Communication.msDefaultModelNumber;
                applicationService.DeviceDetails.DaugtherCardVersion = string.Empty;
                // Cleared here. It is set again only if the "metertype" read further down
                // succeeds.
                clsGlobals.DeviceMeterType = MeterType.NONE;

                // Published before the database is reloaded, so the connected state is announced
                // while the device-specific reads are still to run.
                applicationNotifier.Notify(Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                string sSpreadsheets = isBootLoader
                    ? applicationService.FirmwareFileDetails.FilePath
                    : applicationService.AttributesFileDetails.FilePath;
                // Reloads the spreadsheet, this time keyed by the firmware version just taken from
                // the device rather than the value used by the earlier loads.
                await demandLoaderServices.Load((ILoader)dataService, sSpreadsheets, applicationService.DeviceDetails.FirmwareVersion);
                // A null database means the load failed. A database that exists but reports not
                // loaded gets the separate attribute database message below.
                if (dataService.Database == null)
                {
                    if (isBootLoader)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    userMessageService.ShowAndLogMessage(sFunctionName + " Error: Unable to Load Excel Database", "Error");
                    return await FinishConnect(false, token);
                }
                if (!dataService.Database.IsLoaded)
                {
                    if (isBootLoader)
                    {
                        eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                            new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    }
                    userMessageService.ShowUncaughtFailureToLoadAttributeDatabase(applicationService.AttributesFileDetails.FilePath);
                    return await FinishConnect(false, token);
                }

                // Signalled only after both database checks have passed.
                dataService.RaiseDataReady();

                // The bootloader check above has already rejected other types, so a bootloader
                // connect that gets here lights READ_DEVICE_CONFIGURATION.
                if (isBootLoader && clsGlobals.DeviceType == DeviceType.BOOTLOADER_SAME70)
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.READ_DEVICE_CONFIGURATION, FirmwareLedState.ON));
                }
                else if (isBootLoader)
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                }
                #endregion

                #region Communication Control - Device Specific

                /// Read device specific details for the detected device type.
                /// As each attribute is read, that data is converted and stored in the appropriate details.

                switch (clsGlobals.DeviceType)
                {
                    // MVP_UFM reads the daughter card version, or uses "N/A" when that read fails.
                    // It then refreshes the manufacturing step, sets factory mode to match the
                    // access level, and fills the three elbow correction lists.
                    case DeviceType.MVP_UFM:
                        if (dataService.ReadAttribute("cfgSlaveFirmwareVersion", out var tsDaugtherCardVersion, out var teDb))
                        {
                            applicationService.DeviceDetails.DaugtherCardVersion = tsDaugtherCardVersion.FirmwareVersionString();
                        }
                        else
                        {
                            applicationService.DeviceDetails.DaugtherCardVersion = "N/A";
                        }

                        // Supported only for a connected MVP_UFM whose firmware is compatible with
                        // "1.1.9". Otherwise the manufacturing data goes back to its initial
                        // state.
                        if (IsLastManufacturingStepSupported())
                        {
                            LogFile.LogInfo(sFunctionName, "Calling ForceRefreshOfMfgStepCBO();");
                            ForceRefreshOfMfgStep();
                        }
                        else
                        {
                            ManufacturingStep.InitializeManufacturingData(sFunctionName, applicationService.ManufacturingDetails);
                        }

                        if (accessLevelService.CurrentAccess == UserInterfaceAccessLevel.FACTORY)
                        {
                            // FACTORY access turns factory mode on and any other level turns it off;
                            // failures are only logged, and only when a message came back.
                            if (!clsConfig.DetectAndSetFactoryPassword(true, ProgramAction.DEVICE_CONNECTION, accessLevelService.CurrentAccess, Communication, dataService.Database, out string psMsg) && psMsg.Length > 0)
                            {
                                LogFile.LogWarning(sFunctionName, "Error Setting Factory Mode ON: " + psMsg);
                            }
                        }
                        else if (accessLevelService.CurrentAccess != UserInterfaceAccessLevel.FACTORY
                            && !clsConfig.DetectAndSetFactoryPassword(false, ProgramAction.DEVICE_CONNECTION, accessLevelService.CurrentAccess, Communication, dataService.Database, out string miscMsg)
                            && miscMsg.Length > 0)
                        {
                            LogFile.LogWarning(sFunctionName, "Error Setting Factory Mode OFF: " + miscMsg);
                        }

                        // Each list is filled from the attribute of the given name in the loaded
                        // database.
                        ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("elbowobstructiontype", applicationService.ElbowCorrectionDetails.ElbowObstructionType, dataService.Database);
                        ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("elbowobstructiondistance", applicationService.ElbowCorrectionDetails.ElbowObstructionDistance, dataService.Database);
                        ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("elboworientation", applicationService.ElbowCorrectionDetails.ElbowOrientation, dataService.Database);
                        break;

                    // Reached on a bootloader connect, or on a meter connect that found the
                    // bootloader. Nothing device-specific is read; only log lines are written.
                    case DeviceType.BOOTLOADER_SAME70:
                        var tcString = "SAME_70 Bootloader Detected, Use 'Firmware Update' to interact with Bootloader.";
                        LogFile.LogInfo(sFunctionName, tcString);
                        LogFile.LogWarning("CONNECTED TO BOOTLOADER, READY", false);
                        break;

                    case DeviceType.SONIC_IN_A_PIPE_CPL_ONLY:
                    case DeviceType.SONIC_IN_A_PIPE_DPL:
                        // When the meter size read fails, BodySize keeps whatever it held before,
                        // because the reset above does not clear it.
                        if (!dataService.ReadAttribute("fmmetersize", out var tuBodySize, out var tnDb))
                        {
                            break;
                        }
                        applicationService.DeviceDetails.BodySize = tuBodySize.PrintString(true);
                        break;
                    
                    // Both ultrasonic types read pipe, auxiliary I/O and date attributes. Only a
                    // NullReferenceException is handled here: it is logged and shown, and the
                    // connection continues. Other exceptions, such as a year that does not parse
                    // as an integer, reach the outer catch and fail the connect.
                    case DeviceType.ULTRASONIC_ANALOG_CPL_ONLY:
                    case DeviceType.ULTRASONIC_DIGITAL_CPL_ONLY:
                        try
                        {
                            // MeterTag changes only on a successful read; otherwise it keeps its
                            // earlier value.
                            if (dataService.ReadAttribute("AttachedTag", out var straddedString, out var tDb))
                            {
                                applicationService.DeviceDetails.MeterTag = straddedString.PrintString(true);
                            }

                            // Set true while the pipe lists are filled, and set back to false
                            // after the last pipe read further down.
                            applicationService.PipeConfigDetails.IsFirstLoadfromDevice = true;
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("pipeconfigtype", applicationService.PipeConfigDetails.PipeConfigurationType, dataService.Database);
                            // Index 0 of the configuration type list means a standard pipe. Any
                            // other index is treated as a custom pipe, which uses the custom
                            // material group and reads its ID and OD.
                            if (applicationService.PipeConfigDetails.PipeConfigurationType.SelectedIndex == 0)
                            {
                                applicationService.PipeConfigDetails.IsStandardPipe = true;
                                applicationService.PipeConfigDetails.IsCustomPipe = false;
                                ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("pipestdmaterial", applicationService.PipeConfigDetails.PipeMaterial, dataService.Database);
                                ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("PipestdSchedule", applicationService.PipeConfigDetails.PipeSchedule, dataService.Database);
                                var altItemLabel = "";
                                // The schedule's label is passed on only when a schedule is
                                // selected and the list is not empty; otherwise the nominal size
                                // list gets an empty label. The schedule list must therefore be
                                // filled before the size list.
                                if (applicationService.PipeConfigDetails.PipeSchedule.SelectedIndex >= 0 && applicationService.PipeConfigDetails.PipeSchedule.Values.Count > 0)
                                {
                                    altItemLabel = applicationService.PipeConfigDetails.PipeSchedule.Values[applicationService.PipeConfigDetails.PipeSchedule.SelectedIndex].ItemLabel;
                                }
                                ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("Pipestdnominalsize", applicationService.PipeConfigDetails.PipeSize, dataService.Database, altItemLabel);
                            }
                            else
                            {
                                applicationService.PipeConfigDetails.IsStandardPipe = false;
                                applicationService.PipeConfigDetails.IsCustomPipe = true;
                                ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("PipeCustomMaterialGroup", applicationService.PipeConfigDetails.PipeMaterial, dataService.Database);

                                // These reads ignore the returned bool. If the out value is null,
                                // PrintString throws a NullReferenceException, which the catch
                                // below handles.
                                dataService.ReadAttribute("PipeCustomID", out var straddedString1, out var tDb1);
                                applicationService.PipeConfigDetails.CustomPipeID = straddedString1.PrintString(true);

                                dataService.ReadAttribute("PipeCustomOD", out var straddedString2, out var tDb2);
                                applicationService.PipeConfigDetails.CustomPipeOD = straddedString2.PrintString(true);
                            }

                            // Sets the named DeviceDetails property to the description of the
                            // current pick-list value of the given attribute.
                            dataService.SetCaptionForPickListAttribute("sensortype", applicationService.DeviceDetails, nameof(applicationService.DeviceDetails.SensorType), PickListLabelCaptionFormat.DESCRIPTION);
                            dataService.SetCaptionForPickListAttribute("pipestdmaterial", applicationService.DeviceDetails, nameof(applicationService.DeviceDetails.Material), PickListLabelCaptionFormat.DESCRIPTION);
                            dataService.SetCaptionForPickListAttribute("Pipestdnominalsize", applicationService.DeviceDetails, nameof(applicationService.DeviceDetails.BodySize), PickListLabelCaptionFormat.DESCRIPTION);

                            // Like the custom pipe reads, these four ignore the read result.
                            dataService.ReadAttribute("velocityTableNum", out var straddedString3, out var tDb3);
                            applicationService.PipeConfigDetails.TableVelocityNum = straddedString3.PrintString(true);

                            dataService.ReadAttribute("MaxStackHeight", out var straddedString4, out var tDb4);
                            applicationService.PipeConfigDetails.MaxStackH = straddedString4.PrintString(true);

                            dataService.ReadAttribute("GaugeLength", out var straddedString5, out var tDb5);
                            applicationService.PipeConfigDetails.GaugeLength = straddedString5.PrintString(true);

                            dataService.ReadAttribute("MeterLength", out var straddedString6, out var tDb6);
                            applicationService.PipeConfigDetails.MeterLength = straddedString6.PrintString(true);

                            dataService.ReadAttribute("MinimumExposedStem", out var straddedString7, out var tDb7);
                            applicationService.PipeConfigDetails.RemainingStem = straddedString7.PrintString(true);

                            // Ends the first-load window opened before the pipe lists were filled.
                            applicationService.PipeConfigDetails.IsFirstLoadfromDevice = false;
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseDur1", applicationService.AuxIODetails.PulseDuration1, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseDur2", applicationService.AuxIODetails.PulseDuration2, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseDur3", applicationService.AuxIODetails.PulseDuration3, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOut1", applicationService.AuxIODetails.DO1Config, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOut2", applicationService.AuxIODetails.DO2Config, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOut3", applicationService.AuxIODetails.DO3Config, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseFactor1", applicationService.AuxIODetails.ScalePulse1Config, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseFactor2", applicationService.AuxIODetails.ScalePulse2Config, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgAuxOutPulseFactor3", applicationService.AuxIODetails.ScalePulse3Config, dataService.Database);

                            // From here on, a field is assigned only when its read succeeds, so a
                            // failed read keeps the previous value.
                            if (dataService.ReadAttribute("AOUTMax1", out var straddedString8, out var tDb8))
                            {
                                applicationService.AuxIODetails.AOUTMax1 = straddedString8.PrintString(true);
                            }

                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("AOUTType1", applicationService.AuxIODetails.AnalogOutConfig, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("AOUTSignalType1", applicationService.AuxIODetails.AnalogOutRange, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("AOUTAlarmEnable1", applicationService.AuxIODetails.AnalogOutAlarmEnable, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("UserFilterSelection", applicationService.AuxIODetails.AnalogOutDamping, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgFlowUnits", applicationService.AuxIODetails.FlowRateUnits, dataService.Database);
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("cfgVolumeUnits", applicationService.AuxIODetails.VolumeUnits, dataService.Database);
                            if (dataService.ReadAttribute("maxFreqOutHz", out var straddedString9, out var tDb9))
                            {
                                applicationService.AuxIODetails.MaxFreqOut = straddedString9.PrintString(true);
                            }

                            if (dataService.ReadAttribute("flowAtMaxFreqGpm", out var straddedString10, out var tDb10))
                            {
                                applicationService.AuxIODetails.FreqMaxFlowGPM = straddedString10.PrintString(true);
                            }

                            if (dataService.ReadAttribute("pipeStdConfigVersion", out var straddedString11, out var tDb11))
                            {
                                applicationService.PipeConfigDetails.PipeConfigVer = straddedString11.PrintString(true);
                            }

                            if (dataService.ReadAttribute("velocityTableVersion", out var straddedString12, out var tDb12))
                            {
                                applicationService.PipeConfigDetails.TableVelocityVer = straddedString12.PrintString(true);
                            }

                            if (dataService.ReadAttribute("FieldConfigTechName", out var straddedString13, out var tDb13))
                            {
                                applicationService.PipeConfigDetails.ConfigTechName = straddedString13.PrintString(true);
                            }

                            // The bootloader version is formatted as a firmware version string,
                            // like the daughter card version.
                            if (dataService.ReadAttribute("idBootloaderVersion", out var straddedString14, out var tDb14))
                            {
                                applicationService.DeviceDetails.BootloaderVersion = straddedString14.FirmwareVersionString();
                            }

                            //used for date of first configuration and date of manufacturing
                            string last_Day = "1";
                            string last_Month = "1";
                            string last_Year = "1";
                            if (dataService.ReadAttribute("LastConfigUpdateYear", out var straddedString25, out var tDb25))
                            {
                                last_Year = straddedString25.PrintString(true);
                            }

                            if (dataService.ReadAttribute("LastConfigUpdateMonth", out var straddedString15, out var tDb15))
                            {
                                last_Month = straddedString15.PrintString(true);
                            }

                            if (dataService.ReadAttribute("LastConfigUpdateDay", out var straddedString16, out var tDb16))
                            {
                                last_Day = straddedString16.PrintString(true);
                            }

                            // Each missing part defaults to "1", and the year is stored as an
                            // offset from 2000. Year 23, month 4, day 9 gives "4/9/2023"; three
                            // failed reads give "1/1/2001".
                            int lastconfigyear = 2000 + int.Parse(last_Year);
                            applicationService.DeviceDetails.FieldConfigDate = last_Month + "/" + last_Day + "/" + lastconfigyear.ToString();

                            string mfg_Day = "1";
                            string mfg_Month = "1";
                            string mfg_Year = "1";
                            if (dataService.ReadAttribute("mfgDateYear", out var straddedString17, out var tDb17))
                            {
                                mfg_Year = straddedString17.PrintString(true);
                            }

                            if (dataService.ReadAttribute("mfgDateMonth", out var straddedString18, out var tDb18))
                            {
                                mfg_Month = straddedString18.PrintString(true);
                            }

                            if (dataService.ReadAttribute("mfgDateDay", out var straddedString19, out var tDb19))
                            {
                                mfg_Day = straddedString19.PrintString(true);
                            }

                            // Same scheme as the configuration date. int.Parse throws on a year
                            // that is not an integer, and this try does not catch that exception.
                            int mfgyear = 2000 + int.Parse(mfg_Year);
                            applicationService.DeviceDetails.ManufDate = mfg_Month + "/" + mfg_Day + "/" + mfgyear.ToString();
                            // MeterFactorPPG is maxFreq * 60 / maxFreqGpm: 1000 and 50 give 1000 *
                            // 60 / 50 = 1200. If either text fails to parse, the value stays 0. A
                            // divisor of 0 yields an infinite float, whose text is then stored.
                            float calcMeterFactorPPG = 0;
                            // Both inputs come from the AuxIODetails fields set above, so a failed
                            // read uses the value left there earlier.
                            if (float.TryParse(applicationService.AuxIODetails.MaxFreqOut, out var maxFreq) && float.TryParse(applicationService.AuxIODetails.FreqMaxFlowGPM, out var maxFreqGpm))
                            {
                                calcMeterFactorPPG = (maxFreq * 60) / maxFreqGpm;
                            }

                            applicationService.AuxIODetails.MeterFactorPPG = calcMeterFactorPPG.ToString();
                        }
                        catch (NullReferenceException nullEx)
                        {
                            // The message is logged and shown in a blocking message box. The
                            // switch then ends, and the common reads below still run.
                            var sNull = "Something went wrong. Most likely your device firmware version is not supported by this version of the GUI, or you are using the wrong attribute database.\nSee the log file for more details.\n\nWill try to connect anyway but some features may not work ...";
                            LogFile.LogError(sFunctionName, sNull, nullEx);
                            System.Windows.MessageBox.Show(sNull, "Connection Problem");
                        }
                        break;

                    default:
                        break;
                }

                // These reads run for every device type. On success they replace the serial and
                // model numbers taken from the link's default data.
                if (dataService.ReadAttribute("serialnumber", out var straddedString20, out var tDb20))
                {
                    clsGlobals.DeviceSerialNumber = straddedString20.PrintString(true);
                    applicationService.DeviceDetails.SerialNumber = clsGlobals.DeviceSerialNumber;
                }

                if (dataService.ReadAttribute("modelnumber", out var straddedString21, out var tDb21))
                {
                    applicationService.DeviceDetails.ModelNumber = straddedString21.PrintString(true);
                }

                dataService.SetCaptionForPickListAttribute("metertype", applicationService.DeviceDetails, nameof(applicationService.DeviceDetails.MeterType), PickListLabelCaptionFormat.DESCRIPTION);
                // The raw value is converted to int and cast to MeterType. A failed read leaves
                // NONE from the reset above.
                if (dataService.ReadAttribute("metertype", out var meterType, out _))
                    clsGlobals.DeviceMeterType = (MeterType)Convert.ToInt32(meterType.GetValue());
                // Same scheme as the ultrasonic dates: parts default to "1" and the year is offset
                // by 2000. This block is outside that try, so a year that does not parse throws to
                // the outer catch and fails the connect.
                string cal_Day = "1";
                string cal_Month = "1";
                string cal_Year = "1";
                if (dataService.ReadAttribute("caldateday", out var straddedString22, out var tDb22))
                {
                    cal_Day = straddedString22.PrintString(true);
                }

                if (dataService.ReadAttribute("caldatemonth", out var straddedString23, out var tDb23))
                {
                    cal_Month = straddedString23.PrintString(true);
                }

                if (dataService.ReadAttribute("caldateyear", out var straddedString24, out var tDb24))
                {
                    cal_Year = straddedString24.PrintString(true);
                }

                int calyear = 2000 + int.Parse(cal_Year);

                applicationService.DeviceDetails.CalDate = cal_Month + "/" + cal_Day + "/" + calyear.ToString();

                // SetTags refills the list, so the selected tag is saved first and put back
                // afterwards to keep the user's choice. The same is done for the record and stream
                // tags.
                var tag = applicationService.DataLoggingDetails.ExportTag;
                dataService.Database.SetTags(applicationService.DataLoggingDetails.ExportTags);
                applicationService.DataLoggingDetails.ExportTag = tag; // restore old value
                tag = applicationService.DataLoggingDetails.RecordTag;
                dataService.Database.SetTags(applicationService.DataLoggingDetails.RecordTags);
                applicationService.DataLoggingDetails.RecordTag = tag; // restore old value

                tag = applicationService.StreamDetails.StreamTag;
                dataService.Database.SetTags(applicationService.StreamDetails.StreamTags);
                applicationService.StreamDetails.StreamTag = tag;

                // Loads the remaining detail objects with the caller's token. Only after this
                // completes is the connect counted as successful.
                await applicationService.LoadDetailsAsync(token);

                clsGlobals.SetAutomationIgnoreTabChanges(true);
                clsGlobals.SetElbowIgnoreIndexChanges(true);

                clsGlobals.SetAutomationIgnoreTabChanges(false);
                clsGlobals.SetElbowIgnoreIndexChanges(false);
                // The only place the result becomes true; any early exit or exception leaves it
                // false.
                boolReturn = true;
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here and is logged with show set.
                // FinishConnect below then disconnects.
                var errorString = "Error Connecting to Device.";
                LogFile.LogError(sFunctionName, errorString, ex, show: true);
            }

            return await FinishConnect(boolReturn, token);
        }

        /// <summary>
        /// Disconnects only on failure, then publishes the state read from the link itself. A
        /// successful call therefore reports CONNECTED only if the link says it is connected.
        /// </summary>
        private async Task<bool> FinishConnect(bool connected, CancellationToken token)
        {
            // A failed connect closes the link and clears the port fields through Disconnect
            // before the state is published.
            if (!connected)
            {
                // Close all open ports
                await Disconnect(token);
            }

            applicationNotifier.Notify(Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

            return connected;
        }

        /// <summary>
        /// Asks for the name of a device to simulate and sets clsGlobals.DeviceType from it.
        /// Returns false on cancel, on a result without a target value, or on a name that is not a
        /// DeviceType.
        /// </summary>
        private bool ProcessSimDevice()
        {
            var functionName = MethodBase.GetCurrentMethod().Name;
            // Starts as Cancel so that a dialog closed without invoking the callback counts as
            // cancelled. The callback must run before ShowDialog returns, or the user's answer is
            // not seen.
            Prism.Services.Dialogs.IDialogResult iDialogResult = new Prism.Services.Dialogs.DialogResult(Prism.Services.Dialogs.ButtonResult.Cancel);
            windowService.ShowDialog(
                "UserInputDataDialogViewModel",
                new Prism.Services.Dialogs.DialogParameters
                {
                    { "NavParams.Message", "Please insert the Device name you would like to simulate." },
                    { "NavParams.Size", System.Windows.SizeToContent.WidthAndHeight },
                    { "NavParams.Title", "Device" },
                    { "NavParams.Label", "Name" },
                    { "NavParam.Default", "SYSTEM_1000" }
                }, result => iDialogResult = result);
            if (iDialogResult.Result == Prism.Services.Dialogs.ButtonResult.OK && iDialogResult.Parameters.ContainsKey("NavParams.Target"))
            {
                // Parsing ignores case, so "system_1000" matches SYSTEM_1000. Enum.TryParse also
                // accepts numeric text, even for values that are not defined.
                if (Enum.TryParse<DeviceType>(iDialogResult.Parameters.GetValue<string>("NavParams.Target"), true, out DeviceType meType))
                {
                    clsGlobals.DeviceType = meType;
                    return true;
                }
                else
                {
                    // Logs every DeviceType value so that the accepted names are visible.
                    LogFile.LogError(functionName, "Could not identify device. \nDevices supported:" + Enum.GetValues(typeof(DeviceType)).Print(), null);
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a worker task. Settings are saved without being awaited, the link and the
        /// statistics log are closed, the port fields are cleared and DISCONNECTED is published.
        /// Returns false only if one of these throws.
        /// </summary>
        public Task<bool> Disconnect(CancellationToken token)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            // The token only decides whether the task starts; once running, the body does not
            // check it. If the token is already cancelled, awaiting the task throws instead of
            // returning a result.
            return Task.Factory.StartNew(() =>
            {
                clsConfig.OutputFunction(functionName, true);
                StringBuilder portString = new StringBuilder("Port: ");
                try
                {
                    applicationService.SaveDetailsAsync(default);
                    // The port's open state is logged before the link is closed.
                    if (Communication.SerialPort.IsOpen)
                    {
                        portString.Append(Communication.SerialPort.PortName + " is Open");
                    }
                    else
                    {
                        portString.Append(Communication.SerialPort.PortName + " is NOT OPEN");
                    }
                    LogFile.LogInfo(functionName, portString.ToString(), true);
                    Communication.Disconnect();
                    // The communications log is closed only if one exists, which Connect creates
                    // once its default data has been read.
                    clsGlobals.CommsLogInUse?.ErrorLog_CloseCommunicationsLog(applicationService.DataLoggingDetails.ShowCommunicationInfo);
                    // Clearing this flag here is why the Connect* callers set it only after
                    // Connect has returned.
                    m_bUSBMeterConnectionAttemptError = false;
                    applicationService.ConnectionDetails.LongPort = string.Empty;
                    // ConnectDetect tests this cleared Port to see that a connect did not end
                    // connected.
                    applicationService.ConnectionDetails.Port = string.Empty;
                    IsBootLoaderActive = false;
                    applicationNotifier.Notify(ApplicationStates.DISCONNECTED);
                    // Invoked last, after DISCONNECTED is published, and only if dataService holds
                    // an action.
                    dataService.RedirectAction?.Invoke();
                    return true;
                }
                catch (Exception ex)
                {
                    var errorString = string.Format("Disconnecting from Device on Port {0}", portString);
                    // Failures go both to the automation error log and to the normal log, and the
                    // method then returns false.
                    commandLineService.AddMPCAutomationErrorAndDiagnosticLog(functionName, errorString);
                    LogFile.LogError(functionName ?? "", errorString ?? "", ex);
                }

                return false;
            }, token);
        }

        #region UI - Firmware Tab: SAM3
        /// <summary>
        ///** @brief Connect to the bootloader.
        ///</summary>
        public async Task ConnectFirmware(CancellationToken token, params object[] parameters)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            bool locateUsbPortSuccess = true;
            bool userRetryContinueApprovedToFindPort = true;

            try
            {
                DeviceEvents.UpdateLogStartLocation(functionName, DeviceOperation.CONNECT);
                UiServices.SetBusyState();
                // Publishes the LED reset before the new attempt, so no state from an earlier one
                // remains.
                eventAggregator.GetEvent<LedStateResetEvent>().Publish();

                // The extended port names are kept as the fallback port used below.
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out List<string> extendedPortNames);
                // Each pass resets the cancel flag and scans Plug and Play devices for the
                // bootloader. On failure the user is asked whether to retry; No ends the loop with
                // locateUsbPortSuccess false.
                while (userRetryContinueApprovedToFindPort)
                {
                    m_bBootloaderConnectionAttemptUSBMPECancel = false;
                    locateUsbPortSuccess = FindUSBDeviceCOMPort(true);
                    if (!locateUsbPortSuccess)
                    {
                        userRetryContinueApprovedToFindPort = ButtonResult.Yes == userMessageService.ShowUSBPortNotDetectedRetry_YesNo().Result;
                        continue;
                    }

                    // FindUSBDeviceCOMPort can succeed with an empty Port when the device was
                    // found but no COM number came from its name or caption. The first extended
                    // port name is used in that case.
                    if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
                    {
                        applicationService.ConnectionDetails.Port = extendedPortNames.ToArray()[0];
                    }
                    break;
                }

                if (locateUsbPortSuccess)
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.DETECT_USB_BOOT_LOADER, FirmwareLedState.ON));

                    LogFile.LogInfo("Connecting to BootLoader using Port " + applicationService.ConnectionDetails.Port + ", please wait..");

                    // Short pause before connecting. The caller's token is not passed on, so
                    // Connect cannot be cancelled through it.
                    clsConfig.Wait(1);
                    m_bUSBMeterConnectionAttemptError = false;
                    if (await Connect(CancellationToken.None, true))
                    {
                        clsConfig.OutputFunction("CONNECTEDBL");
                        IsBootLoaderActive = true;
                        // Notifies again after IsBootLoaderActive is set, because Connect's own
                        // notification came before the flag changed.
                        applicationNotifier.Notify(communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    }
                    else
                    {
                        // Set after Connect returns, because Disconnect, which a failed Connect
                        // runs, clears this flag.
                        m_bUSBMeterConnectionAttemptError = true;
                    }
                }
                else
                {
                    eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                        new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                    // Clears the port so that later checks see no connection.
                    applicationService.ConnectionDetails.Port = string.Empty;
                    LogFile.LogWarning(functionName, "Unable to connect ..");
                    clsConfig.Wait(1);
                    if (m_bBootloaderConnectionAttemptUSBMPECancel)
                    {
                        clsConfig.OutputFunction("ERROR_MPE_DETECTED");
                    }
                }

                UiServices.ClearBusyState();
                // Exports the device event for the log span recorded by UpdateLogStartLocation at
                // the start of this method.
                DeviceEvents.ExportDeviceEvent(functionName, DeviceOperation.CONNECT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                eventAggregator.GetEvent<LedStateChangedEvent>().Publish(
                    new LedStateChangedDetails(FirmwareLed.CURRENT, FirmwareLedState.ERROR));
                var msg = "Error Connecting to BootLoader";
                LogFile.LogError(functionName, msg, ex);
            }
        }
        #endregion

        #region UI - Top Connection Area
        /// <summary>
        /// Looks for the meter's USB device, retrying while the user answers Yes, then connects
        /// with isBootLoader false. Unlike ConnectFirmware there is no fallback port, so a device
        /// found without a COM number reaches Connect with an empty Port and fails its port check.
        /// </summary>
        public async Task ConnectUsb(CancellationToken token, params object[] parameters)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            try
            {
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out List<string> extendedPortNames);
                bool userRetryContinueApprovedToFindUSBMPEPort = true;
                bool locateUsbPortSuccess = true;

                // The loop ends when a device is found or when the user declines a retry. In the
                // second case locateUsbPortSuccess stays false.
                while (userRetryContinueApprovedToFindUSBMPEPort)
                {
                    m_bUSBMeterConnectionAttemptBootloaderCancel = false;
                    locateUsbPortSuccess = FindUSBDeviceCOMPort(false);
                    if (!locateUsbPortSuccess)
                    {
                        userRetryContinueApprovedToFindUSBMPEPort = ButtonResult.Yes == userMessageService.ShowUSBPortNotDetectedRetry_YesNo().Result;
                    }
                    else
                    {
                        userRetryContinueApprovedToFindUSBMPEPort = false;
                    }
                }

                if (locateUsbPortSuccess)
                {
                    LogFile.LogInfo("Connecting to MPE via USB Port using " + applicationService.ConnectionDetails.Port + ", please wait..");

                    clsConfig.Wait(1);
                    m_bUSBMeterConnectionAttemptError = false;
                    // The caller's token is replaced by CancellationToken.None, so this connect,
                    // its Disconnect and its detail loading cannot be cancelled.
                    if (await Connect(CancellationToken.None, false))
                    {
                        clsConfig.OutputFunction("CONNECTEDMETER");
                        IsBootLoaderActive = false;
                        // Published here regardless of the link's own state, unlike
                        // ConnectFirmware, which reads IsConnected.
                        applicationNotifier.Notify(ApplicationStates.CONNECTED);
                    }
                    else
                    {
                        // Set after Connect returns, for the same reason as in ConnectFirmware.
                        // ConnectDetect uses it to stop before the serial search.
                        m_bUSBMeterConnectionAttemptError = true;
                    }
                }
                else
                {
                    // Port and LongPort are cleared so that ConnectDetect moves on to the serial
                    // search.
                    applicationService.ConnectionDetails.Port = string.Empty;
                    applicationService.ConnectionDetails.LongPort = string.Empty;
                    LogFile.LogWarning(functionName, "Unable to detect meter ..");
                    clsConfig.Wait(1);
                }
            }
            catch (Exception ex)
            {
                var msg = "Error Connecting to Device";
                LogFile.LogError(functionName, msg, ex);
            }
        }

        /// <summary>
        ///** @brief Connect serial.
        ///</summary>
        public async Task ConnectSerial(CancellationToken token, params object[] parameters)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            clsConfig.OutputFunction(functionName);
            try
            {
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out List<string> extendedPortNames);

                // An empty baud rate defaults to "115200". GetSerialPortForMeter then probes every
                // brief COM port name at that rate.
                if (applicationService.ConnectionDetails.BaudRate.Length == 0)
                {
                    applicationService.ConnectionDetails.BaudRate = "115200";
                }

                // The first port that answers a MAC ID read becomes Port.
                if (GetSerialPortForMeter(true, applicationService.ConnectionDetails.BaudRate, out string sShortCOMPortNameWithMatchingMeterFound))
                {
                    // LongPort is looked up separately from the extended descriptions of the COM
                    // ports.
                    applicationService.ConnectionDetails.Port = sShortCOMPortNameWithMatchingMeterFound;
                    // LongPort keeps its previous value if no extended description contains
                    // "(<port>)".
                    if (GetSerialPortDescriptionFromCOMPortName(sShortCOMPortNameWithMatchingMeterFound, out string sLongCOMPortNameWithMatchingMeterFound))
                    {
                        applicationService.ConnectionDetails.LongPort = sLongCOMPortNameWithMatchingMeterFound;
                    }

                    LogFile.LogInfo("Connecting to MPE via Serial Port using " + applicationService.ConnectionDetails.Port + ", please wait..");

                    clsConfig.Wait(1);
                    m_bUSBMeterConnectionAttemptError = false;
                    // Unlike ConnectUsb, this passes the caller's token to Connect, so it reaches
                    // Disconnect and LoadDetailsAsync.
                    if (await Connect(token, false))
                    {
                        clsConfig.OutputFunction("CONNECTEDMETER");
                        IsBootLoaderActive = false;
                        applicationNotifier.Notify(ApplicationStates.CONNECTED);
                    }
                    else
                    {
                        m_bUSBMeterConnectionAttemptError = true;
                    }
                }
                else
                {
                    // No port answered, so both port fields are cleared and ConnectDetect reports
                    // UNABLE_TO_DETECT_METER.
                    applicationService.ConnectionDetails.Port = string.Empty;
                    applicationService.ConnectionDetails.LongPort = string.Empty;
                    LogFile.LogWarning(functionName, "Unable to detect Meter ..");
                    clsConfig.Wait(1);
                }
            }
            catch (Exception ex)
            {
                var msg = "Error Connecting to Device";
                LogFile.LogError(functionName, msg, ex);
            }
        }

        /// <summary>
        ///** @brief Connect select.
        ///</summary>
        public async Task ConnectSelect(CancellationToken token, params object[] parameters)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Records where the log stands now, so the export at the end covers only this
                // connect.
                DeviceEvents.UpdateLogStartLocation(functionName, DeviceOperation.CONNECT);
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out List<string> extendedPortNames);

                if (applicationService.ConnectionDetails.BaudRate.Length == 0)
                {
                    applicationService.ConnectionDetails.BaudRate = "115200";
                }

                bool boolFailed = true;
                // .Result waits for the selection dialog. Yes with a non-empty short name starts
                // the connect; anything else leaves boolFailed true.
                if (userMessageService.DisplayListOfCOMPortsToSelect(out string sSelectedPortShortName, out string sSelectedPortLongName).Result == ButtonResult.Yes
                    && sSelectedPortShortName.Length > 0)
                {
                    applicationService.ConnectionDetails.LongPort = sSelectedPortLongName;
                    applicationService.ConnectionDetails.Port = sSelectedPortShortName;
                    LogFile.LogInfo("Connecting to MPE using Selected Port " + applicationService.ConnectionDetails.Port + ", please wait..");

                    boolFailed = false;
                    m_bUSBMeterConnectionAttemptError = false;
                    // The busy state is set before Connect and cleared after the try, even when an
                    // exception was caught.
                    UiServices.SetBusyState();
                    if (await Connect(token, false))
                    {
                        clsConfig.OutputFunction("CONNECTEDMETER");
                        IsBootLoaderActive = false;
                        applicationNotifier.Notify(ApplicationStates.CONNECTED);
                    }
                    else
                    {
                        // The port fields are cleared here as well, so a failed selected-port
                        // connect leaves no port behind.
                        m_bUSBMeterConnectionAttemptError = true;
                        applicationService.ConnectionDetails.Port = string.Empty;
                        applicationService.ConnectionDetails.LongPort = string.Empty;
                        LogFile.LogWarning("Unable to connect using " + sSelectedPortShortName + ", Cannot continue..");
                        // The flag is the one ConnectUsb resets before each USB search; here it
                        // only decides whether the bootloader code is output.
                        if (m_bUSBMeterConnectionAttemptBootloaderCancel)
                        {
                            clsConfig.OutputFunction("ERROR_BOOTLOADER_DETECTED");
                        }
                    }
                }

                // Reached when the dialog was not confirmed or returned an empty name.
                if (boolFailed)
                {
                    applicationService.ConnectionDetails.Port = string.Empty;
                    applicationService.ConnectionDetails.LongPort = string.Empty;
                    LogFile.LogWarning("No COM Port Selected, Cannot continue..");
                }

                DeviceEvents.ExportDeviceEvent(functionName, DeviceOperation.CONNECT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                var msg = "Unable to Allow User to Select a COM Port";
                LogFile.LogError(functionName, msg, ex);
            }
            UiServices.ClearBusyState();
        }

        /// <summary>
        /// Tries USB first and falls back to serial, reporting the outcome code through
        /// OutputFunction. A USB attempt that found a port but failed to connect stops with
        /// ERROR_LOADING_MPE_ATTRIBUTE_DB instead of trying serial.
        /// </summary>
        public async Task ConnectDetect(CancellationToken token, params object[] parameters)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            try
            {
                // While this is true, Connect chooses its spreadsheet through the INI and, in
                // Simulation mode, asks for a device name. The finally block turns it off on every
                // exit.
                isAutoDetect = true;
                m_bUSBMeterConnectionAttemptError = false;
                await ConnectUsb(token, parameters);
                // An empty Port means the USB path did not end connected: either no device was
                // found, or Connect failed and its Disconnect cleared the port.
                if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
                {
                    if (m_bUSBMeterConnectionAttemptError)
                    {
                        clsConfig.OutputFunction("ERROR_LOADING_MPE_ATTRIBUTE_DB");
                        return;
                    }

                    if (m_bUSBMeterConnectionAttemptBootloaderCancel)
                    {
                        clsConfig.OutputFunction("ERROR_BOOTLOADER_DETECTED");
                        return;
                    }

                    // Reached only when neither flag is set, that is, when the USB search found no
                    // device.
                    await ConnectSerial(token, parameters);
                    if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
                    {
                        // A serial port was found but Connect failed, and its Disconnect cleared
                        // Port, so this reports the same error code as the USB case.
                        if (m_bUSBMeterConnectionAttemptError)
                        {
                            clsConfig.OutputFunction("ERROR_LOADING_MPE_ATTRIBUTE_DB");
                            return;
                        }

                        // The serial search found no meter, and there is no further fallback.
                        clsConfig.OutputFunction("UNABLE_TO_DETECT_METER");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = "Unable to Auto-Detect USB/Serial Meter";
                LogFile.LogError(functionName, msg, ex);
                return;
            }
            finally
            {
                isAutoDetect = false;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Reads the device's last completed manufacturing step and applies it while index-change
        /// handling is suppressed. A failed read applies an empty string.
        /// </summary>
        private void ForceRefreshOfMfgStep()
        {
            string functionName = MethodBase.GetCurrentMethod().Name;

            // Saved so the suppression flag can be restored to its previous value, including after
            // an exception.
            bool originalState = clsGlobals.ManufacturingStepIgnoreIndexChanges;

            try
            {
                string sLastCompleted = "";
                if (dataService.ReadAttribute("mfgLastCompletedStep", out var lastCompletedStep, out var tDb))
                {
                    sLastCompleted = lastCompletedStep.PrintString(true);
                }
                else
                {
                    sLastCompleted = "";
                }

                // Suppressed before the step is set, so the index change that setting it causes is
                // ignored.
                clsGlobals.SetManufacturingStepIgnoreIndexChanges(true);
                ManufacturingStep.SetDeviceManufacturingStepComplete_FromStringInt(functionName, sLastCompleted, applicationService.ManufacturingDetails);
            }
            catch (Exception ex)
            {
                var msg = "Unable to update mfgLastCompletedStep based on value from Device";
                LogFile.LogError(functionName, msg, ex);
            }

            // Restores only when the value differs from the saved one.
            if (originalState != clsGlobals.ManufacturingStepIgnoreIndexChanges)
            {
                clsGlobals.SetManufacturingStepIgnoreIndexChanges(originalState);
            }
        }

        /// <summary>
        /// Finds the extended description that contains "(&lt;port&gt;)", comparing trimmed,
        /// upper-case text: "com3" matches "USB Serial Port (COM3)", while COM1 does not match
        /// "(COM10)" because of the closing parenthesis. The first match wins. No match, or an
        /// exception, returns false with an empty description.
        /// </summary>
        private bool GetSerialPortDescriptionFromCOMPortName(string sPortName, out string sReturnPortDescription)
        {
            var functionName = MethodBase.GetCurrentMethod().Name;
            bool bSearchSucceeded = false;
            sReturnPortDescription = "";
            try
            {
                var portList = COMPortFunctions.GetList_String_OfExtendedCOMPortNames();
                foreach (var sPortNameAndDescription in portList)
                {
                    if (sPortNameAndDescription.Trim().ToUpper().Contains("(" + sPortName.ToUpper().Trim() + ")"))
                    {
                        sReturnPortDescription = sPortNameAndDescription;
                        bSearchSucceeded = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = "Error Occurred Processing COM Port Descriptions; Searching for COM Port: " + sPortName;
                LogFile.LogError(functionName, msg, ex);
            }

            return bSearchSucceeded;
        }

        private bool IsLastManufacturingStepSupported()
        {
            bool LaststeponOpen = false;

            // True only for an MVP_UFM that is connected and whose firmware version is compatible
            // with "1.1.9". The compatibility message is not used.
            if (clsGlobals.DeviceType == DeviceType.MVP_UFM && Communication.IsConnected
                && clsConfig.IsAttributeFirmwareVersionCompatible(applicationService.DeviceDetails.FirmwareVersion, "1.1.9", "", out string sMessage))
            {
                LaststeponOpen = true;
            }

            return LaststeponOpen;
        }

        /// <summary>
        ///** @brief Gets serial port for meter.
        ///</summary>
        private bool GetSerialPortForMeter(bool bMeterNotBootloader, string sBaudRate, out string sReturnPort)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            bool bSearchSucceeded = false;
            var iBaudRate = clsConfig.ReturnValidInt(sBaudRate);

            sReturnPort = "";

            string foundPort = "";
            // bMeterNotBootloader only changes the text in the log lines; the probe itself is the
            // same.
            string seeking = bMeterNotBootloader ? "Meter" : "BootLoader";
            try
            {
                // Probes each brief COM port name in turn and keeps the first that answers a MAC
                // ID read at the given baud rate. An exception during the search returns false
                // with an empty port.
                var ports = COMPortFunctions.GetArray_String_OfBriefCOMPortNames();
                foreach (var sPort in ports)
                {
                    if (IsDeviceOnCOMPort(sPort, iBaudRate))
                    {
                        foundPort = sPort;
                        bSearchSucceeded = true;
                        break;
                    }
                }

                if (bSearchSucceeded)
                {
                    LogFile.LogInfo(functionName, "Found Device on Port: " + foundPort);
                    sReturnPort = foundPort;
                    LogFile.LogInfo(functionName, "Confirming " + seeking + ", Please wait..");
                    // Short pause after a hit, before the caller connects to that port.
                    clsConfig.Wait(1);
                }
            }
            catch (Exception ex)
            {
                var msg = "Error Occurred Looking for Meter/Device: " + seeking + " COM Port";
                LogFile.LogError(functionName, msg, ex);
            }

            return bSearchSucceeded;
        }

        /// <summary>
        /// Opens the port, reads the "macid" attribute once and reports whether a value came back.
        /// The link is disconnected at the end in every case, whether the port matched, failed to
        /// open or threw.
        /// </summary>
        private bool IsDeviceOnCOMPort(string sPort, int iBaudRate)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            bool bSearchSucceeded = false;

            try
            {
                // The arrays are parallel: index i pairs an ID list, a data type, an attribute
                // name and an instance, and receives its value and protocol message at the same
                // index. Only one entry is filled in.
                clsIDList[] AttribIDsToReadAndCheck = { clsAttributeIDs.MacIDIDs };
                AttributeDataType[] Datatype = { AttributeDataType.DATA_TYPE_TBD };
                clsDataContainer[] readValue = new clsDataContainer[1];
                ProtocolMsgType[] PrMsgs = new ProtocolMsgType[1];

                var msAttribNamesToGet = new string[] { "macid" };
                var miInstances = new int[] { 1 };

                // A port that cannot be opened is logged and skipped, and the result stays false.
                if (!Communication.OpenPort(sPort, iBaudRate))
                {
                    LogFile.LogWarning(functionName, "Error Opening Port: " + sPort + ", Skipping port..");
                }
                else
                {
                    for (int i = 0; i < AttribIDsToReadAndCheck.Length; i++)
                    {
                        var sCur = msAttribNamesToGet[i];

                        LogFile.LogInfo(functionName, "Reading " + clsConfig.GetDescriptionForIDList(AttribIDsToReadAndCheck[i]) + ", Port: " + sPort);
                        bool bResult = false;
                        try
                        {
                            LogFile.LogInfo(functionName, "Testing " + sPort + " at Baud Rate: " + iBaudRate.ToString());
                            // Lower retry limits keep each probe short. They remain set on this
                            // link object after the probe.
                            Communication.MaxCommsAttempts = 2;
                            Communication.MaxCorruptedAttempts = 2;
                            Communication.MaxCorruptedCommsOverloopAttempts = 1;
                            Communication.MaxDefaultDataCommsAttempts = 2;
                            Communication.MaxDuplicateCorruptedReplies = 2;
                            Communication.MaxNoCommsAttempts = 2;

                            // An exception from the read is swallowed and leaves bResult false, so
                            // the port simply counts as no match.
                            bResult = Communication.ReadWriteAttribute(sCur, AttribIDsToReadAndCheck[i], true, /*pLockKey*/null, miInstances[i], Datatype[i], out readValue[i], out PrMsgs[i]);
                        }
                        catch
                        {
                        }

                        // Waits after every read, whatever its result.
                        clsConfig.Wait(10);
                        if (bResult && readValue[i] != null)
                        {
                            // Only the "macid" entry can mark success; any other name would be
                            // logged as unknown.
                            if (sCur != null && sCur == "macid")
                            {
                                LogFile.LogInfo(sCur + ": " + readValue[i].PrintString(true));
                                bSearchSucceeded = true;
                            }
                            else
                            {
                                LogFile.LogWarning(functionName, "Unknown Var: " + sCur);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = "Error Occurred Testing for Device on Port: " + sPort;
                LogFile.LogError(functionName, msg, ex);
            }

            Communication.Disconnect(false);
            return bSearchSucceeded;
        }

        /// <summary>
        /// Searches the Plug and Play devices for the USB meter or bootloader, identified by one of the defined
        /// VIDs and PIDs, and resolves the COM port it is attached to.
        /// @return \c bool : Returns \c TRUE if the device is found.
        /// </summary>
        private bool FindUSBDeviceCOMPort(bool isBootLoader)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            // Marks a device that was found but whose COM number could not be extracted. The
            // method still returns true for it, with an empty Port.
            bool deviceFound = false;
            bool deviceFoundNeedCommCheck = false;
            try
            {
                if (isBootLoader)
                {
                    LogFile.LogInfo("Looking for USB MPE/FSM BootLoader..");
                }
                else
                {
                    LogFile.LogInfo("Looking for USB MPE/FSM Meter..");
                }

                // Each entry is matched as an upper-case substring of the device's object path
                // text; the literals hold two backslash characters after USB.
                string[] bootloaderVidPids = new string[]
                {
                    "USB\\\\VID_03EB&PID_2404", // Microchip USB to Serial converter
                    "USB\\\\VID_0483&PID_5740"  // USB Composite Serial and Virtual Storage
                };

                // These entries are tried only in the second pass, and only a bootloader search
                // accepts a match; for a meter search a match sets foundDevice to false.
                string[] usbSerialPorts = new string[]
                {
                    "USB\\\\VID_10C4&PID_EA60", // CP210x
                    "USB\\\\VID_0403&PID_6001", // FT232
                    "USB\\\\VID_0403&PID_6015" // FT232X
                };

                bool foundDevice = false;

                string portLongName = "";
                string portShortName = "";

                // In simulation no WMI query runs. The name and caption are both set to a fixed
                // text ending in "(COM0)", and the device counts as found.
                if (clsGlobals.IsSimulationActive)
                {
                    portShortName = "Communication Device Class ASF simulation (COM0)";
                    portLongName = "Communication Device Class ASF simulation (COM0)";
                    foundDevice = true;
                }
                else
                {
                    string query = "SELECT * FROM Win32_PnPEntity";
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                    ManagementObjectCollection deviceList = searcher.Get();
                    // Replaced by the matching device. Its path and properties are logged only
                    // when foundDevice ends true.
                    ManagementObject mo = new ManagementObject();
                    // Cleared before the scan so that a port from an earlier search cannot survive
                    // a failed one.
                    applicationService.ConnectionDetails.Port = string.Empty;
                    applicationService.ConnectionDetails.LongPort = string.Empty;

                    foreach (ManagementObject managementObject in deviceList)
                    {
                        // The exact meter instance is tested before the bootloader list, because
                        // its path also contains the first bootloader VID/PID text. It counts only
                        // for a meter search. For a bootloader search foundDevice becomes false
                        // and the scan goes on, although mo still refers to this device.
                        if (managementObject.Path.ToString().ToUpper().Contains("USB\\\\VID_03EB&PID_2404\\\\11337709D0CB".ToUpper()))
                        {
                            foundDevice = !isBootLoader;
                            LogFile.LogWarning(functionName, "FSM /MPE METER DETECTED:");
                            mo = managementObject;
                        }
                        else
                        {
                            foreach (string comPort in bootloaderVidPids)
                            {
                                if (managementObject.Path.ToString().ToUpper().Contains(comPort.ToUpper()))
                                {
                                    // The result depends on the mode: a meter search does not
                                    // count a bootloader match and keeps scanning.
                                    foundDevice = isBootLoader;
                                    LogFile.LogWarning(functionName, "BOOTLOADER DETECTED:");
                                    mo = managementObject;
                                    break;
                                }
                            }
                        }

                        // Stops at the first device that counts for the current mode.
                        if (foundDevice)
                        {
                            // If found, break
                            break;
                        }
                    }

                    // Generic Solution to discover FSM bootloader when board is Renesas or STM or Other generic COM Port
                    if (!foundDevice)
                    {
                        // Runs the query again for a second pass over the generic USB serial
                        // adapters. This pass runs only if the first pass found nothing that
                        // counts.
                        foreach (ManagementObject item in searcher.Get())
                        {
                            foreach (string comPort in usbSerialPorts)
                            {
                                if (item.Path.ToString().ToUpper().Contains(comPort.ToUpper()))
                                {
                                    foundDevice = isBootLoader;
                                    LogFile.LogWarning(functionName, "BOOTLOADER DETECTED (Generic Serial Port):");
                                    mo = item;
                                    break;
                                }
                            }

                            if (foundDevice)
                            {
                                // If found, break
                                break;
                            }
                        }
                    }

                    // Logs every property of the chosen device. hardwareid and compatibleid hold
                    // string arrays and are logged item by item.
                    if (foundDevice)
                    {
                        LogFile.LogInfo("------------------------");
                        LogFile.LogInfo(mo.Path.ToString());
                        foreach (PropertyData prop in mo.Properties)
                        {
                            var sArrayPropertyNames = new string[] { "compatibleid", "hardwareid" };
                            if (clsConfig.IsAnyStringToFindInToSeach(prop.Name.ToLower(), sArrayPropertyNames))
                            {
                                foreach (var sCur in (string[])prop.Value)
                                {
                                    LogFile.LogInfo(prop.Name + ": " + sCur);
                                }
                            }
                            else
                            {
                                LogFile.LogInfo(string.Format("{0}: {1}", prop.Name, prop.Value));
                            }

                            // Only the first name and caption seen are kept. The COM number is
                            // extracted from them below.
                            if (string.IsNullOrEmpty(portShortName))
                            {
                                switch (prop.Name.ToLower().Trim())
                                {
                                    case "name":
                                        portShortName = prop.Value.ToString();
                                        LogFile.LogInfo(clsConfig.PadLead("Target Name", 30) + portShortName);
                                        break;
                                }
                            }

                            if (string.IsNullOrEmpty(portLongName))
                            {
                                switch (prop.Name.ToLower().Trim())
                                {
                                    case "caption":
                                        portLongName = prop.Value.ToString();
                                        LogFile.LogInfo(clsConfig.PadLead("Target Caption", 30) + portLongName);
                                        break;
                                }
                            }
                        }
                        LogFile.LogInfo("------------------------");
                    }
                }

                // Extracts a COM name from the name or the caption, then keeps it only if it
                // matches a port in the current extended list. That match sets Port and LongPort.
                if (foundDevice)
                {
                    LogFile.LogInfo(functionName + ", Valid device detected, continuing..");
                    LogFile.LogInfo(clsConfig.PadLead("Target Name", 30) + portShortName);
                    LogFile.LogInfo(clsConfig.PadLead("Target Caption", 30) + portLongName);
                    applicationService.ConnectionDetails.Port = string.Empty;
                    applicationService.ConnectionDetails.LongPort = string.Empty;

                    string sExtractedComPortFromNameOrCaption = clsConfig.ExtractComPortFromNameOrCaption(portShortName, portLongName);

                    if (!string.IsNullOrEmpty(sExtractedComPortFromNameOrCaption))
                    {
                        List<string> portList = COMPortFunctions.GetList_String_OfExtendedCOMPortNames();
                        if (clsConfig.ExtractCompareCommunicationPort(sExtractedComPortFromNameOrCaption, portList, out string sPortShortName, out string sPortLongName))
                        {
                            applicationService.ConnectionDetails.Port = sPortShortName;
                            applicationService.ConnectionDetails.LongPort = sPortLongName;
                        }
                    }
                    else
                    {
                        // No COM number could be extracted, so the device counts as found with an
                        // empty Port and the caller decides how to go on.
                        deviceFoundNeedCommCheck = true;
                    }
                }
                else
                {
                    LogFile.LogWarning(functionName, "Warning: No Devices Detected!");
                }

                if (isBootLoader)
                {
                    if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
                    {
                        LogFile.LogWarning(functionName, "No Valid USB BootLoader COM Port Detected, or Windows didn't tell me the COM number, will try work around if possible ...");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(applicationService.ConnectionDetails.Port))
                    {
                        LogFile.LogWarning(functionName, "No Valid USB MPE COM Port Detected, Cannot continue..");
                    }
                }

                // True when a port was resolved, or when the device was found but no COM number
                // came out. A found device whose extracted name matches no current port gives
                // false.
                deviceFound = (foundDevice && !string.IsNullOrEmpty(applicationService.ConnectionDetails.Port)) || deviceFoundNeedCommCheck;
            }
            catch (Exception ex)
            {
                var msg = "Unable to search all COM ports for FSM USB BL Serial Number...";
                // Errors are shown to the user, and the method returns false.
                LogFile.LogError(functionName, msg, ex, show: true);
            }

            return deviceFound;
        }

        /// <summary>
        ///** @brief Load spreadsheets.
        ///</summary>
        private Task<bool> LoadSpreadsheets(bool isBootLoader, CancellationToken token)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            // Picks the spreadsheet path for the current clsGlobals.DeviceType from the
            // Spreadsheets section of the auto-detect INI and stores it as the firmware or
            // attributes path. It runs on a worker task, where the token only decides whether it
            // starts. Connect awaits it but ignores the returned bool.
            return Task.Factory.StartNew(() =>
            {
                string databaseInitFile = clsConfig.GetSpreadsheetsInitFilePath();

                try
                {
                    // A missing INI file is first copied from Resources\DeviceAutoDetect.ini under
                    // the current directory. File.Copy throws if that file is absent, which ends
                    // in the catch.
                    if (!clsConfig.IsFileValid(databaseInitFile))
                    {
                        System.IO.File.Copy(System.IO.Path.Combine(Environment.CurrentDirectory, "Resources", "DeviceAutoDetect.ini"), databaseInitFile);
                    }

                    // The key is the enum name of the device type, for example MVP_UFM.
                    var spreadsheetPath = clsConfig.ReadINIValue("Spreadsheets", clsGlobals.DeviceType.ToString(), databaseInitFile);
                    // Without an entry for the device type the chosen database stays.
                    if (spreadsheetPath.Length == 0)
                        return true;
                    // Only the path for the current mode changes; the other file path keeps its
                    // value.
                    if (isBootLoader)
                    {
                        applicationService.FirmwareFileDetails.FilePath = spreadsheetPath;
                    }
                    else
                    {
                        applicationService.AttributesFileDetails.FilePath = spreadsheetPath;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    LogFile.LogError(functionName, ex.Message, ex);
                }

                // Reached only after an exception; a missing INI key returns true without reaching
                // this line.
                LogFile.LogError(functionName, $"The file '{databaseInitFile}' is invalid!", null);
                return false;
            }, token);
        }

        #endregion


    }
}
