using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;

namespace Diagnostic.Common.Communication
{
    /// <summary>
    /// The serial link to one device. Every read or write of an attribute is framed by
    /// clsStateMachines.Encode, written to the port, and its reply is decoded byte by byte by a
    /// fresh clsReceiveStateMachine. Failed exchanges are repeated within the Max*Attempts limits.
    /// </summary>
    public class clsCommunications : IDeviceCommunication
    {
        #region Private Variables

        private readonly ISerialPort serialPort;
        private readonly IUserMessageService userMessageService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IDataService dataService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// One exchange at a time: the live pages, the recorder and the terminal share the link.
        /// </summary>
        private readonly object portLock = new object();

        /// <summary>
        /// The attribute that holds the device's factory login state.
        /// </summary>
        private const string FactoryPasswordAttribute = "factorypassword";

        /// <summary>
        /// Running message ids for the communications statistics log; 0 means "not set" there, so
        /// the first message is 1.
        /// </summary>
        private long txMessageId;
        private long rxMessageId;

        #endregion

        #region Properties

        public EventHandler<DeviceTypeDetectedArgs> DeviceDetected { get; set; }

        public int MaxCorruptedCommsOverloopAttempts { get; set; } = 2;
        public int MaxCommsAttempts { get; set; } = 3;
        public int MaxCorruptedAttempts { get; set; } = 3;
        public int MaxDefaultDataCommsAttempts { get; set; } = 5;
        public int MaxDuplicateCorruptedReplies { get; set; } = 2;
        public int MaxNoCommsAttempts { get; set; } = 3;

        public bool IsConnected => serialPort != null && serialPort.IsOpen;

        /// <summary>
        /// The address requests go to. It starts as the address given at construction (255 reaches
        /// whatever device is on the link) and becomes the device's own MAC ID once
        /// ReadDefaultData has read it.
        /// </summary>
        public byte mbDefaultMacID { get; private set; }
        public VendorID meDefaultVendorID { get; private set; } = VendorID.NONE;
        public string msDefaultFirmwareVersion { get; private set; } = "";
        public string msDefaultSerialNumber { get; private set; } = "";
        public string msDefaultModelNumber { get; private set; } = "";
        public string msDefaultCommunicationsInfo { get; private set; } = "";

        /// <summary>
        /// Set when the link failed in a way that needs a reconnect (port lost, write timeout
        /// not retried); long-running readers stop on it. Cleared when the port opens.
        /// </summary>
        public bool ShowCommsReset { get; set; }

        public ISerialPort SerialPort => serialPort;

        #endregion

        #region Constructor

        public clsCommunications(ISerialPort serialPort, byte macId, IUserMessageService userMessageService,
            IAccessLevelService accessLevelService, IDataService dataService, IEventAggregator eventAggregator)
        {
            this.serialPort = serialPort;
            this.mbDefaultMacID = macId;
            this.userMessageService = userMessageService;
            this.accessLevelService = accessLevelService;
            this.dataService = dataService;
            this.eventAggregator = eventAggregator;
        }

        ~clsCommunications()
        {
            Disconnect(true);
        }

        #endregion

        #region Port

        public bool OpenPort(string stringCOMPort, int intBaudRate)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                serialPort.PortName = stringCOMPort;
                serialPort.BaudRate = intBaudRate;
                serialPort.Open();
                serialPort.DiscardInBuffer();

                clsGlobals.COMPortInUseName = stringCOMPort;
                clsGlobals.COMPortInUseBaudRate = intBaudRate.ToString();
                msDefaultCommunicationsInfo = stringCOMPort + "/" + intBaudRate;
                ShowCommsReset = false;

                LogFile.LogInfo(sFn, "Opened " + msDefaultCommunicationsInfo);
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogError(sFn, "Unable to open port " + stringCOMPort + " at " + intBaudRate, ex);
            }

            return false;
        }

        /// <summary>
        /// Asks Windows whether the open port belongs to a USB device. In simulation no query is
        /// made and the answer is false.
        /// </summary>
        public bool IsCurrentCOMPortUSB()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            if (clsGlobals.IsSimulationActive || serialPort == null || string.IsNullOrEmpty(serialPort.PortName))
            {
                return false;
            }

            try
            {
                string portTag = "(" + serialPort.PortName + ")";
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string caption = device["Caption"]?.ToString() ?? "";
                        string deviceId = device["PNPDeviceID"]?.ToString() ?? "";
                        if (caption.Contains(portTag))
                        {
                            return deviceId.StartsWith("USB", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.LogError(sFn, "Unable to determine whether " + serialPort.PortName + " is a USB port", ex);
            }

            return false;
        }

        public void Disconnect(bool isDestructor = false)
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                if (!isDestructor)
                {
                    clsGlobals.COMPortInUseName = "";
                    clsGlobals.COMPortInUseBaudRate = "";
                    LogFile.LogInfo(MethodBase.GetCurrentMethod().Name, "Port closed: " + serialPort?.PortName);
                }
            }
            catch (Exception ex)
            {
                // The finalizer must not throw; an ordinary call logs the failure.
                if (!isDestructor)
                {
                    LogFile.LogError(MethodBase.GetCurrentMethod().Name, "Error closing port", ex);
                }
            }
        }

        #endregion

        #region Default Data

        /// <summary>
        /// Reads the identity of the device on the link: MAC ID (by its fixed IDs, so it works
        /// before any database is known), then vendor, firmware version, serial number, model number
        /// and device type by name through the basic (or the main) attribute database. The MAC ID
        /// and the device type must be read; the rest is logged when missing.
        /// </summary>
        public bool ReadDefaultData()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;

            clsCSVDatabase db = dataService?.BasicsDatabase;
            if (db == null || !db.IsLoaded)
            {
                db = dataService?.Database;
            }

            AttributeDataType macType = AttributeDataType.DATA_TYPE_UINT8;
            if (db != null && db.IsLoaded && db.GetDatafieldByName("macid", out DataField macField))
            {
                macType = macField.eDataType;
            }

            if (!Transfer("macid", clsAttributeIDs.MacIDIDs, true, null, macType, MaxDefaultDataCommsAttempts,
                    out clsDataContainer macId, out ProtocolMsgType mtMac))
            {
                LogFile.LogWarning(sFn, "Unable to read the MAC ID: " + mtMac);
                return false;
            }

            mbDefaultMacID = (byte)ToNumber(macId);
            clsGlobals.DeviceMacID = mbDefaultMacID.ToString();

            if (ReadDefault(db, "vendorid", out clsDataContainer vendor))
            {
                meDefaultVendorID = (VendorID)ToNumber(vendor);
            }

            if (ReadDefault(db, "firmwareversion", out clsDataContainer firmware))
            {
                msDefaultFirmwareVersion = firmware.FirmwareVersionString();
            }

            if (ReadDefault(db, "serialnumber", out clsDataContainer serial))
            {
                msDefaultSerialNumber = serial.PrintString(true);
                clsGlobals.DeviceSerialNumber = msDefaultSerialNumber;
            }

            if (ReadDefault(db, "modelnumber", out clsDataContainer model))
            {
                msDefaultModelNumber = model.PrintString(true);
            }

            if (!ReadDefault(db, "devicetype", out clsDataContainer deviceType))
            {
                LogFile.LogWarning(sFn, "Unable to read the device type, cannot continue.");
                return false;
            }

            clsGlobals.DeviceType = (DeviceType)ToNumber(deviceType);

            LogFile.LogInfo(sFn, "MAC ID: " + mbDefaultMacID + ", Vendor: " + meDefaultVendorID + ", Firmware: " + msDefaultFirmwareVersion
                + ", Serial: " + msDefaultSerialNumber + ", Model: " + msDefaultModelNumber + ", Device: " + clsGlobals.DeviceType);

            var args = new DeviceTypeDetectedArgs(clsGlobals.DeviceType);
            DeviceDetected?.Invoke(this, args);
            return true;
        }

        /// <summary>
        /// Reads one identity attribute by name; false when the database does not hold it or the
        /// device does not answer.
        /// </summary>
        private bool ReadDefault(clsCSVDatabase db, string name, out clsDataContainer value)
        {
            value = null;
            if (db == null || !db.IsLoaded || !db.GetDatafieldByName(name, out DataField field))
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, "'" + name + "' is not in the attribute database");
                return false;
            }

            if (!Transfer(field.strNameOriginal, field.cIDList, true, null, field.eDataType, MaxDefaultDataCommsAttempts,
                    out value, out ProtocolMsgType mt))
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, "Unable to read '" + name + "': " + mt);
                return false;
            }

            return true;
        }

        private static ulong ToNumber(clsDataContainer value)
        {
            switch (value.DataType)
            {
                case AttributeDataType.DATA_TYPE_UINT16: return value.Uint16type;
                case AttributeDataType.DATA_TYPE_UINT32: return value.Uint32type;
                case AttributeDataType.DATA_TYPE_UINT64: return value.Uint64type;
                default: return value.Uint8type;
            }
        }

        #endregion

        #region Factory Password

        /// <summary>
        /// Reads the factory password attribute; a nonzero value means the device is in factory
        /// mode (logged in). Reading the state is open to every level, so a user who has just left
        /// FACTORY can still turn factory mode off.
        /// </summary>
        public bool ReadFactoryPassword(out bool boolFactoryIsLoggedIn)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            boolFactoryIsLoggedIn = false;

            if (!GetFactoryPasswordField(out DataField field, out string error))
            {
                LogFile.LogWarning(sFn, error);
                return false;
            }

            if (!ReadWriteAttribute(false, accessLevelService.CurrentAccess, field, true, null, out clsDataContainer value, out ProtocolMsgType mt))
            {
                LogFile.LogWarning(sFn, "Unable to read '" + field.strNameOriginal + "': " + mt);
                return false;
            }

            boolFactoryIsLoggedIn = ToNumber(value) != 0;
            return true;
        }

        /// <summary>
        /// Writes the factory password attribute: 1 logs in (factory mode on), 0 logs out. Logging
        /// in is allowed only where the attribute's access levels let the current user write it;
        /// logging out is always allowed.
        /// </summary>
        public bool SetFactoryPassword_LoggedInState(bool boolLoginNotLogout, out string stringError)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            stringError = "";

            if (!GetFactoryPasswordField(out DataField field, out stringError))
            {
                return false;
            }

            byte[] bytes = BitConverter.GetBytes(boolLoginNotLogout ? 1UL : 0UL);
            int length = Math.Max(1, Math.Min(field.intDataLength, bytes.Length));

            if (!ReadWriteAttribute(boolLoginNotLogout, accessLevelService.CurrentAccess, field, false, bytes.Take(length).ToList(), out clsDataContainer _, out ProtocolMsgType mt))
            {
                stringError = "Unable to turn factory mode " + (boolLoginNotLogout ? "on" : "off") + ": " + mt;
                LogFile.LogWarning(sFn, stringError);
                return false;
            }

            return true;
        }

        private bool GetFactoryPasswordField(out DataField field, out string error)
        {
            field = null;
            error = "";
            clsCSVDatabase db = dataService?.Database;
            if (db == null || !db.IsLoaded || !db.GetDatafieldByName(FactoryPasswordAttribute, out field))
            {
                error = "'" + FactoryPasswordAttribute + "' is not in the attribute database";
                return false;
            }

            return true;
        }

        #endregion

        #region Read/Write Attribute

        public bool ReadWriteAttribute(bool boolVerifyAccessLevel, UserInterfaceAccessLevel eAccessLevel, DataField dataField, bool bReadNotWrite,
            List<byte> lbToWrite, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            cDataContainer = null;
            mtResult = ProtocolMsgType.ERROR;

            if (dataField == null || dataField.cIDList == null)
            {
                LogFile.LogWarning(sFn, "No attribute definition given");
                return false;
            }

            if (boolVerifyAccessLevel && !dataField.IsAttributeReadableWritableForAccessLevel(eAccessLevel, bReadNotWrite, out string sResult))
            {
                LogFile.LogWarning(sFn, sResult);
                return false;
            }

            return Transfer(dataField.strNameOriginal, dataField.cIDList, bReadNotWrite, lbToWrite, dataField.eDataType, MaxCommsAttempts,
                out cDataContainer, out mtResult);
        }

        public bool ReadWriteAttribute(string sFieldName, clsIDList cIDList, bool bReadNotWrite, List<byte> lbToWrite, int intExpectedBytes,
            AttributeDataType eDataType, out clsDataContainer cDataContainer, out ProtocolMsgType mtReturn)
        {
            bool result = Transfer(sFieldName, cIDList, bReadNotWrite, lbToWrite, eDataType, MaxCommsAttempts, out cDataContainer, out mtReturn);
            if (result && bReadNotWrite && cDataContainer != null && intExpectedBytes > 0 && cDataContainer.Bytearray != null
                && cDataContainer.Bytearray.Length != intExpectedBytes)
            {
                LogFile.LogWarning(MethodBase.GetCurrentMethod().Name,
                    sFieldName + ": expected " + intExpectedBytes + " byte(s), received " + cDataContainer.Bytearray.Length);
            }

            return result;
        }

        /// <summary>
        /// Sends one request and repeats it until a reply decodes. A read answered with data, a
        /// write ACKed and a NACK end the exchange at once. Missing replies end it after
        /// MaxNoCommsAttempts. Corrupted replies (bad checksum, unexpected byte, IDs of another
        /// attribute) are retried up to MaxCorruptedAttempts, or until the same corrupted reply came
        /// MaxDuplicateCorruptedReplies more times; that round may be repeated
        /// MaxCorruptedCommsOverloopAttempts times before MAX_RETRIES is reported. No round runs more
        /// than maxAttempts exchanges.
        /// </summary>
        private bool Transfer(string name, clsIDList cIDList, bool bRead, List<byte> lbToWrite, AttributeDataType eDataType, int maxAttempts,
            out clsDataContainer cDataContainer, out ProtocolMsgType mtResult)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            cDataContainer = null;
            mtResult = ProtocolMsgType.ERROR;

            if (cIDList == null)
            {
                LogFile.LogWarning(sFn, "No IDs for '" + name + "'");
                return false;
            }

            if (!IsConnected)
            {
                LogFile.LogWarning(sFn, "Port is not open, cannot " + (bRead ? "read '" : "write '") + name + "'");
                return false;
            }

            byte flag = (byte)(bRead ? ProtocolReadWriteFlag.READ_FLAG : ProtocolReadWriteFlag.WRITE_FLAG);

            lock (portLock)
            {
                List<byte> request = clsStateMachines.Encode(mbDefaultMacID, flag, cIDList, bRead ? null : (lbToWrite ?? new List<byte>()));
                int noComms = 0;
                int rounds = Math.Max(1, MaxCorruptedCommsOverloopAttempts);

                for (int round = 0; round < rounds; round++)
                {
                    int corrupted = 0;
                    int duplicates = 0;
                    List<byte> lastCorrupted = null;

                    for (int attempt = 0; attempt < maxAttempts; attempt++)
                    {
                        mtResult = Exchange(request, bRead, cIDList, out List<byte> payload, out List<byte> reply);
                        switch (mtResult)
                        {
                            case ProtocolMsgType.READ:
                                try
                                {
                                    cDataContainer = new clsDataContainer(payload, eDataType);
                                }
                                catch (ArgumentException ex)
                                {
                                    // The reply is shorter than the attribute's data type.
                                    LogFile.LogError(sFn, "'" + name + "' reply does not hold a " + eDataType, ex);
                                    mtResult = ProtocolMsgType.ERROR;
                                    return false;
                                }
                                return true;
                            case ProtocolMsgType.WRITE_ACK:
                                return true;
                            case ProtocolMsgType.NACK:
                                LogFile.LogWarning(sFn, "'" + name + "' NACK: " + BitConverter.ToString(request.ToArray()));
                                return false;
                            case ProtocolMsgType.ERROR:
                                return false;
                            case ProtocolMsgType.NO_RESPONSE:
                            case ProtocolMsgType.TIMEOUT:
                                noComms++;
                                if (noComms >= MaxNoCommsAttempts)
                                {
                                    LogFile.LogWarning(sFn, "'" + name + "': " + mtResult + " after " + noComms + " attempt(s)");
                                    return false;
                                }
                                break;
                            default:
                                corrupted++;
                                if (lastCorrupted != null && lastCorrupted.SequenceEqual(reply))
                                {
                                    duplicates++;
                                }
                                lastCorrupted = reply;
                                LogFile.LogWarning(sFn, "'" + name + "' " + mtResult + ": " + BitConverter.ToString(reply.ToArray()));
                                break;
                        }

                        if (corrupted >= MaxCorruptedAttempts || duplicates >= MaxDuplicateCorruptedReplies)
                        {
                            break;
                        }
                    }
                }

                if (mtResult != ProtocolMsgType.NO_RESPONSE && mtResult != ProtocolMsgType.TIMEOUT)
                {
                    mtResult = ProtocolMsgType.MAX_RETRIES;
                }
                LogFile.LogWarning(sFn, "'" + name + "': " + mtResult);
            }

            return false;
        }

        /// <summary>
        /// One request and its reply. A reply that never starts is NO_RESPONSE; one that stops
        /// part way is TIMEOUT; a port fault is ERROR and flags ShowCommsReset.
        /// </summary>
        private ProtocolMsgType Exchange(List<byte> request, bool bRead, clsIDList cIDList, out List<byte> payload, out List<byte> reply)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            payload = new List<byte>();
            reply = new List<byte>();
            CommunicationsLog log = clsGlobals.CommsLogInUse;

            if (bRead) log?.BumpReadAttempts();
            else log?.BumpWriteAttempts();

            var machine = new clsStateMachines.clsReceiveStateMachine();
            bool timedOut = false;
            try
            {
                serialPort.DiscardInBuffer();
                if (!WriteRequest(request))
                {
                    return ProtocolMsgType.ERROR;
                }
                log?.SetTxMessageID(++txMessageId);

                bool moreBytes = true;
                while (moreBytes)
                {
                    int received = serialPort.ReadByte();
                    if (received < 0)
                    {
                        timedOut = true;
                        break;
                    }
                    moreBytes = machine.ProcessByteStateMachine((byte)received, bRead);
                }
            }
            catch (TimeoutException)
            {
                timedOut = true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                ShowCommsReset = true;
                LogFile.LogError(sFn, "Port fault on " + serialPort.PortName, ex);
                return ProtocolMsgType.ERROR;
            }

            reply = machine.lsFullResponse;
            ProtocolMsgType result;
            if (timedOut)
            {
                result = reply.Count == 0 ? ProtocolMsgType.NO_RESPONSE : ProtocolMsgType.TIMEOUT;
                if (bRead) log?.BumpErrorReadTimeout();
                else log?.BumpErrorWriteTimeout();
            }
            else
            {
                result = machine.messageType;
                if (machine.currentState == ProtocolMsgState.COMPLETE)
                {
                    log?.SetRxMessageID(++rxMessageId);
                    if (result == ProtocolMsgType.READ)
                    {
                        // lsMessageOnly: read flag, size, class, instance, attribute, payload.
                        List<byte> message = machine.lsMessageOnly;
                        if (message[2] != cIDList.ClassID || message[3] != cIDList.InstanceID || message[4] != cIDList.AttributeID)
                        {
                            result = ProtocolMsgType.OUT_OF_SEQUENCE;
                        }
                        else
                        {
                            payload = message.GetRange(5, message.Count - 5);
                        }
                    }
                }
            }

            if (result == ProtocolMsgType.READ) log?.BumpReadSuccess();
            if (result == ProtocolMsgType.WRITE_ACK) log?.BumpWriteSuccess();
            log?.BumpMessageTypeResults(result);
            log?.BumpMessageStateResults(machine.pmsFinalStateForLogger);
            return result;
        }

        /// <summary>
        /// A write that times out on a USB port asks the operator whether to try again; declining
        /// (or any other port) flags ShowCommsReset.
        /// </summary>
        private bool WriteRequest(List<byte> request)
        {
            while (true)
            {
                try
                {
                    serialPort.Write(request.ToArray(), 0, request.Count);
                    return true;
                }
                catch (TimeoutException ex)
                {
                    clsGlobals.CommsLogInUse?.BumpErrorWriteTimeout();
                    LogFile.LogError(MethodBase.GetCurrentMethod().Name, "Write timeout on " + serialPort.PortName, ex);
                    if (clsGlobals.COMPortInUseIsUSB
                        && userMessageService?.ShowUSBCommunicationsWriteTimeoutRetry_YesNo()?.Result == ButtonResult.Yes)
                    {
                        continue;
                    }

                    ShowCommsReset = true;
                    return false;
                }
            }
        }

        #endregion
    }
}
