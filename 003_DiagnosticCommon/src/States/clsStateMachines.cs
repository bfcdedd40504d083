/*
 * Frames, checks and sequences messages for a byte protocol whose frames carry a read/write flag,
 * a size byte, class, instance and attribute IDs, an optional payload and a one-byte additive
 * checksum. Encode builds an outgoing frame and appends the sum from CalculateChecksum. The two
 * nested receive machines recompute that same sum over the bytes they collect, to accept or reject
 * an incoming frame. clsReceiveStateMachine parses the reply to a request, starting from an ACK
 * byte, while clsStreamingDataStateMachine parses frames that start with a known MAC ID.
 * clsSendFirmwareStateMachine steps through a bootloader firmware update one state per
 * ProcessFirmwareState call, judging each step from response fields its caller fills in, and does
 * no I/O itself.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Diagnostic.Common.States
{
    /// <summary>
    /// Holds no instance state. The two static helpers are shared by all three nested machines, and
    /// each nested class keeps its own fields, so several machine instances can run side by side
    /// without touching each other's fields.
    /// </summary>
    public class clsStateMachines
    {
        /// <summary>
        /// Builds one outgoing frame as [macId, readWriteFlag, size, ClassID, InstanceID,
        /// AttributeID, payload..., checksum]. The size byte counts the three ID bytes plus the
        /// payload, not the header or the checksum. The checksum is taken over every byte after
        /// macId. With no payload the frame is seven bytes long; with a two-byte payload the size
        /// byte is 5 and the frame is nine bytes. A null payload gives the same frame as an empty
        /// list.
        /// </summary>
        public static List<byte> Encode(byte macId, byte readWriteFlag, clsIDList cIDList, List<byte> payload = null)
        {
            List<byte> lsPacket = new List<byte>();
            // The MAC ID goes first and stays outside the checksum range taken below, which is why
            // that GetRange call starts at index 1.
            lsPacket.Add(macId);
            lsPacket.Add(readWriteFlag);
            // Message size = 3 (Class ID + Instance ID + Attribute ID) + payload
            if (payload != null)
            {
                // A payload of n bytes gives 3 + n, so a 4-byte payload yields 7. In the default
                // unchecked context the cast keeps only the low eight bits, so this field can
                // describe at most 252 payload bytes.
                lsPacket.Add((byte)(3 + payload.Count()));
            }
            else
            {
                // With no payload only the three ID bytes are counted. This matches the 3 that
                // both receive machines subtract from the size byte to get their expected payload
                // length.
                lsPacket.Add((byte)3);
            }
            // The ID bytes go in the fixed order class, instance, attribute. The receive machines
            // step through WAIT_FOR_CLASS_ID, WAIT_FOR_INST_ID and WAIT_FOR_ATTR_ID in that same
            // order.
            lsPacket.Add(cIDList.ClassID);
            lsPacket.Add(cIDList.InstanceID);
            lsPacket.Add(cIDList.AttributeID);
            if (payload != null)
            {
                // Payload bytes follow the IDs unchanged and in list order, so they fall inside
                // the checksum range computed next.
                lsPacket.AddRange(payload);
            }
            // The checksum covers everything after the MAC ID
            byte checksum = CalculateChecksum(lsPacket.GetRange(1, lsPacket.Count() - 1).ToArray());
            // The sum covers readWriteFlag through the last payload byte. Worked example: flag
            // 128, size 3, IDs 1, 2 and 3 and no payload sum to 137, so 137 is appended. The
            // receive machines rebuild this same range in lsMessageOnly, starting with the read
            // flag, to check incoming frames.
            lsPacket.Add(checksum);
            // Returns a new list on each call. Its length is 7 plus the payload count.
            return lsPacket;
        } // public static List<byte> Encode()

        /// <summary>
        /// Adds every byte into an eight-bit accumulator, so the result is the sum of the bytes
        /// modulo 256. An empty array gives 0, and a null array throws as the foreach starts.
        /// Encode uses this to finish outgoing frames, and both receive machines use it to check
        /// the checksum byte of incoming ones.
        /// </summary>
        public static byte CalculateChecksum(byte[] array)
        {
            byte checksum = 0;
            foreach (byte value in array)
            {
                // The compound assignment narrows back to byte, so the sum wraps in the default
                // unchecked context. For example, 200 + 100 leaves 44, since 300 - 256 = 44.
                checksum += value;
            }
            return checksum;
        } // public static byte CalculateChecksum()

        /// <summary>
        /// Drives a bootloader firmware update as a chain of states. Each ProcessFirmwareState call
        /// looks only at the current state and the response fields, sets at most one next state and
        /// returns; nothing here sends data or waits. For each state that reads
        /// FirmwareActionResponse, FirmwareStatusResponse or one of the success flags, the caller
        /// must first perform that step's exchange and store the results. Every failure leads to
        /// ERROR_CANCELLING_UPDATE. Success and failure both pass through CLEAN_UP back to NONE,
        /// where a new update can begin.
        /// </summary>
        public class clsSendFirmwareStateMachine
        {
            /// <summary>
            /// Callers can read it, but only this class changes it: in the constructor,
            /// BeginFirmwareUpdate, OperatorCancelingFirmwareUpdate and ProcessFirmwareState. A
            /// caller can switch on it to decide which exchange to perform before the next
            /// ProcessFirmwareState call.
            /// </summary>
            public BootLoaderUpdateState
                FirmwareMachineState { get; private set; }
            public BootloaderUpdateResult
                DeviceEventUpdateResult { get; set; }
            public bool
                AttemptedReconnectSuccessful { get; set; }
            public bool
                ShowOutputBytes { get; set; }
            public bool
                LogOutputBytes { get; set; }
            /// <summary>
            /// Path given to the constructor. It is checked with clsConfig.IsFileValid in
            /// VERIFY_FIRMWARE_FILE_VALID and repeated in the load-failure log text.
            /// </summary>
            public string
                FirmwareEncryptedFile { get; set; }
            public int
                FirmwareBytesFile { get; set; }
            /// <summary>
            /// Total packet count. LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE ends the packet loop once
            /// FirmwareLastPacketNumber + 1 reaches it.
            /// </summary>
            public int
                FirmwarePacketsFile { get; set; }
            public int
                FirmwarePagesFile { get; set; }
            /// <summary>
            /// Fixed at 32 and read-only. LOCAL_LOOP adds this amount to
            /// FirmwarePageBurnProgress_bytes for every packet, so page progress is counted in
            /// whole packets.
            /// </summary>
            public int
                FirmwarePacketSize_bytes { get; } = 32;
            /// <summary>
            /// Counts page-burn attempts for the current page. It is zeroed in LOCAL_PAGE_BURN and
            /// incremented on each entry to LOC_PAGE_BURN_SEND_PAGE_BURN, so one page gets at most
            /// three burn attempts before the update is cancelled.
            /// </summary>
            private int
                miPageBurnTries;
            /// <summary>
            /// Number of the last packet handed to the send step. It is set to -1 in
            /// LOC_APP_PROCESS_APP_STATISTICS so that the first LOCAL_LOOP increment yields packet
            /// 0.
            /// </summary>
            public int
                FirmwareLastPacketNumber { get; set; }
            public int
                FirmwareCalcTempCRCTimeout_ms { get; set; }
            public int
                FirmwareFlashEraseDelay_ms { get; set; }
            public int
                FirmwareFullAppBurnProcessDelay_ms { get; set; }
            /// <summary>
            /// Bytes in one page. When page progress reaches or passes this value,
            /// LOC_LOOP_CHECK_PAGE_FULL routes to a page burn. At the default of 0, every packet
            /// triggers a burn.
            /// </summary>
            public int
                FirmwarePageBurnSize_bytes { get; set; }
            /// <summary>
            /// Bytes queued for the current page. LOCAL_LOOP adds 32 per packet, and the count
            /// returns to 0 after each successful page burn and at the start of the packet phase.
            /// </summary>
            public int
                FirmwarePageBurnProgress_bytes { get; set; }
            public decimal
                FirmwarePacketProgressChunk { get; set; }
            /// <summary>
            /// Reset to 0 together with the packet counters when the packet phase starts; no state
            /// in this method changes it otherwise.
            /// </summary>
            public decimal
                FirmwarePacketLastProgress { get; set; }
            public byte[]
                PaddingBytesForCRC { get; set; }
            public string
                FirmwareExistingApplicationFirmwareVersion { get; set; }
            /// <summary>
            /// Outcome of the most recent exchange, written by the caller. Most states require
            /// WRITE_ACK after a write or READ after a read request. This class never clears it, so
            /// it must be refreshed before each call that tests it; otherwise the previous step's
            /// value is judged again.
            /// </summary>
            public ProtocolMsgType
                FirmwareActionResponse { get; set; }
            /// <summary>
            /// Bootloader status from the last read reply, also written by the caller. Status
            /// checks accept only SUCCESS, with two exceptions: the page-burn check retries on
            /// FLASH_WRITE_FAILURE or HALF_PAGE_DECRYPT_ERROR, and the cancel path reports
            /// ABORT_COMMAND_INVALID_STATE separately.
            /// </summary>
            public BootLoaderStatus
                FirmwareStatusResponse { get; set; }
            /// <summary>
            /// Set on every failure with a readable reason. CLEAN_UP and NONE leave it as it is, so
            /// the reason can still be read after the machine has returned to NONE.
            /// </summary>
            public string
                FirmwareErrorString { get; set; }
            public ushort
                usFirmwarePaddedUnencryptedLECRC { get; set; }
            public ushort
                usFirmwarePaddedUnencryptedBECRC { get; set; }
            public bool
                boolFirmwarePaddedUnencryptedCRCLoadedFromFile { get; set; }
            public bool
                boolFirmwarePaddedUnencryptedCRCSetForBootloader { get; set; }
            public byte[]
                baFirmwarePaddedFileCRC { get; set; }
            public byte[]
                baFirmwarePaddedFileReverseCRC { get; set; }
            /// <summary>
            /// Caller-set result of sending the key. LOC_APP_CRYPTO_SEND_KEY tests this flag
            /// instead of FirmwareActionResponse.
            /// </summary>
            public bool
                RSAEncryptedAESKeySendSuccess { get; set; }
            public byte[]
                FirmwareRSAEncryptedAESKey { get; set; }
            public byte[]
                FirmwareAESIV { get; set; }
            public string
                EncryptedFileCRCMsgBoxDebugString { get; set; }
            /// <summary>
            /// Appended to the error text in LOCAL_APP_CRC_MISMATCH_REQUEST_CRC. That state reads
            /// its Length, so it must be non-null whenever the CRC status can come back other than
            /// SUCCESS.
            /// </summary>
            public string
                CRCMismatchInfo { get; set; }
            /// <summary>
            /// Tested by LOC_APP_LOAD_ENCRYPTED_FILE. False, the default, sends the update to
            /// ERROR_CANCELLING_UPDATE.
            /// </summary>
            public bool
                FirmwareEncryptedFileValid { get; set; }
            /// <summary>
            /// Tested by LOC_APP_PROCESS_APP_STATISTICS. Only when it is true are the packet
            /// counters reset and packet sending begun.
            /// </summary>
            public bool
                FirmwareFileInitializeSuccessful { get; set; }
            public byte[]
                baFirmwareEncryptedAllBytes { get; set; }
            /// <summary>
            /// Used only in the log lines and error text of a failed
            /// CONNECT_WRITE_TO_CONFIRM_TARGET, to show the firmware's target type next to
            /// clsGlobals.DeviceType.
            /// </summary>
            public DeviceType
                FirmwareDefinedTargetDeviceType { get; set; }

            /// <summary>
            /// Stores the file path and starts idle in NONE. Every other property keeps its default
            /// until the caller sets it, so the success flags read later start out false and the
            /// counts start at 0.
            /// </summary>
            public clsSendFirmwareStateMachine(string sFirmwareFile) // Constructor
            {
                this.FirmwareEncryptedFile = sFirmwareFile;
                this.FirmwareMachineState = BootLoaderUpdateState.NONE;
            } // public clsSendFirmwareStateMachine()

            /// <summary>
            /// Starts an update only from NONE by moving to INITIALIZATION. The
            /// ProcessFirmwareState calls that follow then do the work.
            /// </summary>
            public void BeginFirmwareUpdate()
            {
                string hereIam = System.Reflection.MethodBase.GetCurrentMethod().Name;
                // A call while an update, a cancel or a clean-up is under way is refused with a
                // warning. The state is left unchanged, so two updates cannot overlap on one
                // instance.
                if (this.FirmwareMachineState != BootLoaderUpdateState.NONE)
                {
                    Diagnostic.Common.Logging.LogFile.LogWarning(hereIam, "Unable to Begin Firmware Update, FirmwareMachineState: "
                        + FirmwareMachineState.ToString());
                    return;
                }
                this.FirmwareMachineState = BootLoaderUpdateState.INITIALIZATION;
            } // public void BeginFirmwareUpdate()

            /// <summary>
            /// Requests a cancel from any state other than NONE, including ERROR_CANCELLING_UPDATE
            /// and CLEAN_UP. The next ProcessFirmwareState call then enters the operator cancel
            /// path.
            /// </summary>
            public void OperatorCancelingFirmwareUpdate()
            {
                string hereIam = System.Reflection.MethodBase.GetCurrentMethod().Name;
                // With no update running there is nothing to abort, so the state stays NONE and
                // only a warning is logged.
                if (this.FirmwareMachineState == BootLoaderUpdateState.NONE)
                {
                    Diagnostic.Common.Logging.LogFile.LogWarning(hereIam, "Unable to Cancel Firmware Update THAT IS NOT IN PROCESS... "
                        + "FirmwareMachineState: " + FirmwareMachineState.ToString());
                    return;
                }
                // Overwrites whatever step was current, so that step's response is never examined.
                // The cancel path next expects the caller's abort to be acknowledged in
                // OP_SEND_CANCEL.
                this.FirmwareMachineState = BootLoaderUpdateState.OPERATOR_CANCELLING_UPDATE;
            } // public void OperatorCancelingFirmwareUpdate()

            /// <summary>
            /// Advances the update by one transition per call. Marker states such as INITIALIZATION
            /// or LOC_APP_ERASE_DO_DELAY move on unconditionally. The rest test the caller-filled
            /// responses and either go to the next step or set FirmwareErrorString and go to
            /// ERROR_CANCELLING_UPDATE. A full run covers the file check, device type, target
            /// confirmation, download command, setup reads and writes, erase, key and IV, the
            /// packet and page loop, the CRC check, burn and verify, and ends in
            /// LOCAL_APP_BURN_COMPLETE.
            /// </summary>
            public void ProcessFirmwareState()
            {
                // Holds the method name for the first log line of each error block.
                string hereIam = System.Reflection.MethodBase.GetCurrentMethod().Name;
                switch (FirmwareMachineState)
                {
                    // No check. The file check runs on the next call, so BeginFirmwareUpdate only
                    // has to set a state.
                    case BootLoaderUpdateState.INITIALIZATION:
                        this.FirmwareMachineState = BootLoaderUpdateState.VERIFY_FIRMWARE_FILE_VALID;
                        break;
                    case BootLoaderUpdateState.VERIFY_FIRMWARE_FILE_VALID:
                        string sTemp = "";
                        // Passing moves on to the device-type check. Failing ends the update
                        // before any bootloader exchange is judged.
                        if (clsConfig.IsFileValid(FirmwareEncryptedFile))
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.CONNECTION;
                        }
                        else
                        {
                            // Here and in most error branches below, the state is set before the
                            // log lines. The " ... Error:" line therefore names
                            // ERROR_CANCELLING_UPDATE rather than the failing step; the message
                            // that follows identifies the step.
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam, " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" Unable to locate Encrypted Firmware File '" + FirmwareEncryptedFile + "'");
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "VERIFY_FIRMWARE_FILE_VALID failed, " + sTemp;
                        }
                        break;
                    case BootLoaderUpdateState.CONNECTION:
                        // Only DeviceType.BOOTLOADER_SAME70 in clsGlobals.DeviceType may continue.
                        // Any other connected type cancels the update here.
                        if (clsGlobals.DeviceType != DeviceType.BOOTLOADER_SAME70)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning($"Bootloader does not support FirmwareUpdate for this DeviceType: {clsGlobals.DeviceType}");
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = $"Bootloader does not support FirmwareUpdate for this DeviceType: {clsGlobals.DeviceType}";
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.CONNECT_WRITE_TO_CONFIRM_TARGET;
                        }
                        break;
                    case BootLoaderUpdateState.CONNECT_WRITE_TO_CONFIRM_TARGET:
                        // The caller writes to confirm the target before this call. Anything other
                        // than WRITE_ACK is reported as a device-type mismatch between
                        // FirmwareDefinedTargetDeviceType and clsGlobals.DeviceType.
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("FirmwareActionResponse=" + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning($"The firmware has DeviceType: {this.FirmwareDefinedTargetDeviceType.ToString()}");
                            Diagnostic.Common.Logging.LogFile.LogWarning($"The device is DeviceType: {clsGlobals.DeviceType}");
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = $"Bootloader DeviceType Mismatch: Firmware has DeviceType: {this.FirmwareDefinedTargetDeviceType}"
                                + $", Device is DeviceType: {clsGlobals.DeviceType}";
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.CONNECT_REQUEST_TARGET_WRITE_STATUS;
                        }
                        break;
                    case BootLoaderUpdateState.CONNECT_REQUEST_TARGET_WRITE_STATUS:
                        // A two-stage check that several later states repeat. First the exchange
                        // must have produced READ, then the status in that reply must be SUCCESS.
                        // Each failure gets its own message.
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to REQUEST_TARGET_WRITE_STATUS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to REQUEST_TARGET_WRITE_STATUS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to CONNECT_WRITE_TO_CONFIRM_TARGET with " +
                                FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to CONNECT_WRITE_TO_CONFIRM_TARGET with " +
                                FirmwareStatusResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.CONNECT_REQUEST_TARGET_APPLICATION_VERSION;
                        }
                        break;
                    // No check: no response is tested here, and the next call moves straight into
                    // the local update section.
                    case BootLoaderUpdateState.CONNECT_REQUEST_TARGET_APPLICATION_VERSION:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APPLICATION_UPDATE;
                        break;
                    // Marker state that only leads into LOC_APP_SEND_DOWNLOAD_CMD on the next
                    // call.
                    case BootLoaderUpdateState.LOCAL_APPLICATION_UPDATE:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_SEND_DOWNLOAD_CMD;
                        break;
                    case BootLoaderUpdateState.LOC_APP_SEND_DOWNLOAD_CMD:
                        // Requires WRITE_ACK for the download command before the page size is
                        // read.
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader is not accepting the DOWNLOAD Action: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader is not accepting the DOWNLOAD Action: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_READ_PAGE_SIZE;
                        }
                        break;
                    // Requires only that a READ reply arrived. No value is stored here, so
                    // FirmwarePageBurnSize_bytes must be set by the caller before the packet loop
                    // uses it.
                    case
                        BootLoaderUpdateState.LOC_APP_READ_PAGE_SIZE:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot transmit the Page Burn Time: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot transmit the Page Burn Time: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_LOAD_ENCRYPTED_FILE;
                        }
                        break;
                    case BootLoaderUpdateState.LOC_APP_LOAD_ENCRYPTED_FILE:
                        // FirmwareEncryptedFileValid is set by the caller after it loads the file.
                        // False cancels the update.
                        if (FirmwareEncryptedFileValid == false)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" Unable to Load Encrypted Firmware File: " + FirmwareEncryptedFile);
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "Valid Encrypted Firmware File is Required & the Application could not Load the Selected Encrypted Firmware File.";
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_PROCESS_APP_STATISTICS;
                        }
                        break;
                    case BootLoaderUpdateState.LOC_APP_PROCESS_APP_STATISTICS:
                        // FirmwareFileInitializeSuccessful must be true here. It is set by the
                        // caller, and without it the packet counters below are never reset.
                        if (FirmwareFileInitializeSuccessful == false)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot process Firmware File to be burned.";
                        }
                        else
                        {
                            // Starting at -1 makes the first LOCAL_LOOP increment produce packet
                            // 0, so packet numbers run from 0 to FirmwarePacketsFile - 1.
                            this.FirmwareLastPacketNumber = -1; // No Packets sent yet
                            this.FirmwarePageBurnProgress_bytes = 0;
                            this.FirmwarePacketLastProgress = 0;
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_SEND_TOTAL_PACKETS;
                        }
                        break;
                    // Requires WRITE_ACK for the packet count written by the caller, before the
                    // three timing reads that follow.
                    case
                        BootLoaderUpdateState.LOC_APP_SEND_TOTAL_PACKETS:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader is not accepting NUMBER_OF_PACKETS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader is not accepting NUMBER_OF_PACKETS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_READ_FLASH_ERASE_ACTION_8_DELAY;
                        }
                        break;
                    // First of three READ-only checks in a row. Each one tests only that a READ
                    // reply arrived, not the value it carried.
                    case
                        BootLoaderUpdateState.LOC_APP_READ_FLASH_ERASE_ACTION_8_DELAY:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot transmit 'fwuFlashEraseDelay': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot transmit 'fwuFlashEraseDelay': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_READ_CALC_TEMPAREA_CRC_ACTION_5_TIMEOUT;
                        }
                        break;
                    // Second timing read, judged the same way: anything other than READ cancels
                    // the update.
                    case BootLoaderUpdateState.LOC_APP_READ_CALC_TEMPAREA_CRC_ACTION_5_TIMEOUT:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot transmit 'fwuTempCalcCRCTimeout': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot transmit 'fwuTempCalcCRCTimeout': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_READ_APP_FULL_BURN_PROCESS_ACTION_6_DELAY;
                        }
                        break;
                    // Last timing read. A READ reply moves on to the erase section.
                    case BootLoaderUpdateState.LOC_APP_READ_APP_FULL_BURN_PROCESS_ACTION_6_DELAY:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot transmit 'fwuAppBurnDelay': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot transmit 'fwuAppBurnDelay': FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_ERASE_SEND;
                        }
                        break;
                    // Section: Erase the non-volatile memory area and verify that the memory has been cleared.
                    case
                        BootLoaderUpdateState.LOC_APP_ERASE_SEND:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader is not accepting the ERASE Action: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader is not accepting the ERASE Action: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            // An acknowledged erase command passes through LOC_APP_ERASE_DO_DELAY
                            // before the status is requested. That step has no check of its own,
                            // so it only separates the command from the status request.
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_ERASE_DO_DELAY;
                        }
                        break;
                    // No check: it only moves on to the erase status request.
                    case
                        BootLoaderUpdateState.LOC_APP_ERASE_DO_DELAY:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_ERASE_CHECK_STATUS;
                        break;
                    // The same READ-then-SUCCESS check as the target status. Only a successful
                    // erase leads on to sending the decryption key.
                    case
                        BootLoaderUpdateState.LOC_APP_ERASE_CHECK_STATUS:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to APP_ERASE_CHECK_STATUS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to APP_ERASE_CHECK_STATUS: FirmwareActionResponse = "
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to APP_ERASE_CHECK_STATUS with "
                                + FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to APP_ERASE_CHECK_STATUS with " + FirmwareStatusResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_KEY;
                        }
                        break;
                    // Section: Send the Decryption Credentials
                    case
                        BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_KEY:
                        if (RSAEncryptedAESKeySendSuccess == false)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloaderis NOT accepting the RSA-ENCRYPTED AES KEY");
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader is NOT accepting the RSA-ENCRYPTED AES KEY..";
                        }
                        else
                        {
                            // The key step is judged by RSAEncryptedAESKeySendSuccess, a flag the
                            // caller sets, rather than by FirmwareActionResponse. Success moves on
                            // to the IV.
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_IV;
                        }
                        break;
                    // Requires WRITE_ACK for the IV. Success opens the packet loop.
                    case
                        BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_IV: // Send the IV
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader Supports Encryption and is NOT accepting the ENCRYPTION IV: FirmwareActionResponse=" 
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader Supports Encryption and is NOT accepting the ENCRYPTION IV: FirmwareActionResponse=" 
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            // The loop begins in LOCAL_LOOP, which numbers the first packet before
                            // it is sent.
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_LOOP;
                            Diagnostic.Common.Logging.LogFile.LogInfo("");
                            Diagnostic.Common.Logging.LogFile.LogInfo("Sending firmware to device, please wait..");
                            Diagnostic.Common.Logging.LogFile.LogInfo("");
                        }
                        break;
                    // Section: PACKETS  &  PAGES
                    case BootLoaderUpdateState.LOCAL_LOOP:
                        // Picks the next packet number and counts its 32 bytes toward the page
                        // before the send is judged. On the first pass, -1 becomes 0 and progress
                        // goes from 0 to 32.
                        FirmwareLastPacketNumber++;
                        FirmwarePageBurnProgress_bytes += FirmwarePacketSize_bytes;
                        this.FirmwareMachineState = BootLoaderUpdateState.LOC_LOOP_SEND_PACKET;
                        break;
                    // Requires WRITE_ACK for the packet numbered FirmwareLastPacketNumber. A
                    // single rejected packet cancels the update with no retry.
                    case
                        BootLoaderUpdateState.LOC_LOOP_SEND_PACKET:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot receive the packet: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot receive the packet: FirmwareActionResponse=" + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_LOOP_CHECK_PAGE_FULL;
                        }
                        break;
                    // Decides whether the page is full. With FirmwarePageBurnSize_bytes = 512,
                    // progress is 480 after packets 0 to 14 and the loop continues. After packet
                    // 15 it is 512, which is not below 512, so a page burn starts.
                    case
                        BootLoaderUpdateState.LOC_LOOP_CHECK_PAGE_FULL:
                        if (FirmwarePageBurnProgress_bytes < FirmwarePageBurnSize_bytes)
                        { 
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE;
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_PAGE_BURN;
                        }
                        break;
                    // Starts each page burn with a fresh retry count, so the three-attempt limit
                    // applies per page, not per update.
                    case
                        BootLoaderUpdateState.LOCAL_PAGE_BURN:
                        this.miPageBurnTries = 0;
                        this.FirmwareMachineState = BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN;
                        break;
                    // Counts every attempt, including retries that come back from
                    // LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS. A missing WRITE_ACK cancels at once,
                    // whatever the count.
                    case
                        BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN:
                        this.miPageBurnTries += 1;
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not ACK the Packet Burn command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not ACK the Packet Burn command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOC_PAGE_BURN_PAGE_BURN_WAIT;
                        }
                        break;
                    // No check: it separates the burn command from the status request.
                    case
                        BootLoaderUpdateState.LOC_PAGE_BURN_PAGE_BURN_WAIT:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS;
                        break;
                    // Reads the burn result. FLASH_WRITE_FAILURE and HALF_PAGE_DECRYPT_ERROR are
                    // retried by returning to LOC_PAGE_BURN_SEND_PAGE_BURN. Any other status that
                    // is not SUCCESS cancels at once.
                    case
                        BootLoaderUpdateState.LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to BURN_STATUS_REQUEST: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to BURN_STATUS_REQUEST: FirmwareActionResponse=" + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            if ((FirmwareStatusResponse == BootLoaderStatus.FLASH_WRITE_FAILURE) || (FirmwareStatusResponse == BootLoaderStatus.HALF_PAGE_DECRYPT_ERROR))
                            {
                                // Trace: attempt 1 fails with the count at 1, so it retries;
                                // attempt 2 fails with 2 and retries again. Attempt 3 fails with
                                // 3, which is not below 3, so the update is cancelled with the
                                // MAX_RETRIES message.
                                if (this.miPageBurnTries < 3)
                                {
                                    this.FirmwareMachineState = BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN;
                                    Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " Error: " + FirmwareStatusResponse.ToString() + ", resending starting at FirmwareMachineState="
                                        + this.FirmwareMachineState.ToString());
                                }
                                else
                                {
                                    this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                                    Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                                    Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " MAX_RETRIES Error:");
                                    Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to BURN_STATUS_REQUEST with " + FirmwareStatusResponse.ToString());
                                    Diagnostic.Common.Logging.LogFile.LogWarning("= MAX_RETRIES, Cannot continue.");
                                    Diagnostic.Common.Logging.LogFile.LogWarning("");
                                    this.FirmwareErrorString = "The Bootloader responded to BURN_STATUS_REQUEST with " + FirmwareStatusResponse.ToString();
                                }
                            }
                            else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                            {
                                this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                                Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                                Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                                Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to BURN_STATUS_REQUEST with " + FirmwareStatusResponse.ToString());
                                Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                                Diagnostic.Common.Logging.LogFile.LogWarning("");
                                this.FirmwareErrorString = "The Bootloader responded to BURN_STATUS_REQUEST with " + FirmwareStatusResponse.ToString();
                            }
                            else
                            {
                                // A burned page goes to the end-of-packets test rather than
                                // straight back to LOCAL_LOOP, so the last page can also end the
                                // loop.
                                this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE;
                                this.FirmwarePageBurnProgress_bytes = 0; // We're starting from 0 for the next page..
                            }
                        }
                        break;
                    // Ends the packet loop once the last packet number plus one reaches
                    // FirmwarePacketsFile. With 3 packets, after packet 2 the sum is 3, which is
                    // not below 3, so the CRC section starts. This test only runs after a packet
                    // has gone out, so packet 0 is always sent first, even when
                    // FirmwarePacketsFile is 0.
                    case
                        BootLoaderUpdateState.LOCAL_LOOP_CHECK_MORE_PACKETS_FOR_PAGE:
                        if ((this.FirmwareLastPacketNumber + 1) >= this.FirmwarePacketsFile)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APPLICATION_BURN_BEGIN_BURN_PROCESS;
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_LOOP;
                        }
                        break;
                    // Send CRC for the Application..
                    case
                        BootLoaderUpdateState.LOCAL_APPLICATION_BURN_BEGIN_BURN_PROCESS:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_SEND_CRC;
                        break;
                    // Requires WRITE_ACK for the application CRC written by the caller.
                    // LOCAL_APPLICATION_BURN_BEGIN_BURN_PROCESS, just before it, has no check of
                    // its own.
                    case
                        BootLoaderUpdateState.LOCAL_APP_SEND_CRC:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not recieve the Application CRC, FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not recieve the Application CRC, FirmwareActionResponse=" + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_SEND_CHECK_APP_CRC;
                        }
                        break;
                    // Requires WRITE_ACK for the command that asks the bootloader to check the
                    // CRC, before the CRC status is read.
                    case
                        BootLoaderUpdateState.LOCAL_APP_SEND_CHECK_APP_CRC:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to the CHECK_APP_CRC command with FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to the CHECK_APP_CRC command with FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_REQUEST_APP_CRC_STATUS;
                        }
                        break;
                    // A reply other than READ cancels directly. A status other than SUCCESS first
                    // goes through LOCAL_APP_CRC_MISMATCH_REQUEST_CRC, so the mismatch details can
                    // be added to the error.
                    case
                        BootLoaderUpdateState.LOCAL_APP_REQUEST_APP_CRC_STATUS:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to REQUEST_APP_CRC_STATUS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to REQUEST_APP_CRC_STATUS: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        { // Error...
                            // Unlike the other error branches, this one logs before changing
                            // state, so the logged state is LOCAL_APP_REQUEST_APP_CRC_STATUS.
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to LOCAL_APP_REQUEST_APP_CRC_STATUS with "
                                + FirmwareStatusResponse.ToString());
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_CRC_MISMATCH_REQUEST_CRC;
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_SEND_BURN;
                        }
                        break;
                    // Builds the CRC error text from a fixed message plus CRCMismatchInfo, then
                    // cancels. It reads no response field, so it finishes in a single call.
                    case
                        BootLoaderUpdateState.LOCAL_APP_CRC_MISMATCH_REQUEST_CRC:
                        Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                        Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                        Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded with an error to LOCAL_APP_REQUEST_APP_CRC_STATUS");
                        this.FirmwareErrorString = "The Bootloader Could Not Verify Application CRC";
                        // An empty string adds nothing. A non-empty one is logged and appended
                        // after a comma.
                        if (CRCMismatchInfo.Length > 0)
                        {
                            Diagnostic.Common.Logging.LogFile.LogWarning("" + CRCMismatchInfo);
                            this.FirmwareErrorString += ", " + CRCMismatchInfo;
                        }
                        Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                        Diagnostic.Common.Logging.LogFile.LogWarning("");
                        this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                        break;
                    // Requires WRITE_ACK for the burn command, which is only reached once the CRC
                    // status was SUCCESS.
                    case
                        BootLoaderUpdateState.LOCAL_APP_BURN_SEND_BURN:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not ACK the APP BURN command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not ACK the APP BURN command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_POST_SEND_DO_DELAY;
                        }
                        break;
                    // No check: it separates the burn command from its status request.
                    case
                        BootLoaderUpdateState.LOCAL_APP_BURN_POST_SEND_DO_DELAY:
                        this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_BURN_STATUS;
                        break;
                    // The same READ-then-SUCCESS check. A good burn moves on to the verify
                    // command.
                    case
                        BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_BURN_STATUS:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to LOCAL_APP_BURN_REQUEST_BURN_STATUS with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to LOCAL_APP_BURN_REQUEST_BURN_STATUS with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to LOCAL_APP_BURN_REQUEST_BURN_STATUS with " + FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to LOCAL_APP_BURN_REQUEST_BURN_STATUS with " + FirmwareStatusResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_SEND_VERIFY;
                        }
                        break;
                    // Requires WRITE_ACK for the verify command before its status is read.
                    case
                        BootLoaderUpdateState.LOCAL_APP_BURN_SEND_VERIFY:
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not ACK the APP VERIFY command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not ACK the APP VERIFY command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_VERIFY_STATUS;
                        }
                        break;
                    // Last check of the update: a READ reply with SUCCESS completes it.
                    case
                        BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_VERIFY_STATUS:
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to LOCAL_APP_BURN_REQUEST_VERIFY_STATUS with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to LOCAL_APP_BURN_REQUEST_VERIFY_STATUS with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to LOCAL_APP_BURN_REQUEST_VERIFY_STATUS with " + FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to LOCAL_APP_BURN_REQUEST_VERIFY_STATUS with " + FirmwareStatusResponse.ToString();
                        }
                        else
                        { // We're Done..
                            this.FirmwareMachineState = BootLoaderUpdateState.LOCAL_APP_BURN_COMPLETE;
                        }
                        break;
                    // Firmware File Update Complete. Perform a final "clean-up", which at this point is to inform the
                    // operator and wait for the next "update" event by returning to the NONE state.
                    case BootLoaderUpdateState.LOCAL_APP_BURN_COMPLETE:
                        // Logs once. The next call passes through CLEAN_UP to NONE, so two more
                        // calls are needed to return to idle.
                        Diagnostic.Common.Logging.LogFile.LogInfo(" FIRMWARE UPDATE COMPLETE");
                        this.FirmwareMachineState = BootLoaderUpdateState.CLEAN_UP;
                        break;
                    // Firmware File Update Error. Perform a final "clean-up", which at this point is to inform the
                    // operator and wait for the next "update" event by returning to the NONE state.
                    case BootLoaderUpdateState.ERROR_CANCELLING_UPDATE:
                        // Every failure branch arrives here, and the reason already stored stays
                        // in FirmwareErrorString. Two calls later the state is NONE.
                        Diagnostic.Common.Logging.LogFile.LogWarning(" FIRMWARE UPDATE FAILED");
                        this.FirmwareMachineState = BootLoaderUpdateState.CLEAN_UP;
                        break;
                    // Operator Canceling Firmware File Update Pathway: send the abort and process the response.
                    case BootLoaderUpdateState.OPERATOR_CANCELLING_UPDATE:
                        // Only logs and hands over to OP_SEND_CANCEL, where the caller's abort
                        // must have been acknowledged.
                        Diagnostic.Common.Logging.LogFile.LogWarning("FIRMWARE UPDATE CANCELED BY END USER, SEND ABORT AND PROCESS RESPONSE");
                        this.FirmwareMachineState = BootLoaderUpdateState.OP_SEND_CANCEL;
                        Diagnostic.Common.Logging.LogFile.LogInfo(" .. complete");
                        break;
                    case BootLoaderUpdateState.OP_SEND_CANCEL:
                        Diagnostic.Common.Logging.LogFile.LogWarning("SENDING FIRMWARE UPDATE CANCEL COMMAND");
                        // The " .. complete" line below is logged whichever branch is taken.
                        if (FirmwareActionResponse != ProtocolMsgType.WRITE_ACK)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not ACK the ABORT command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not ACK the ABORT command: FirmwareActionResponse="
                                + FirmwareActionResponse.ToString();
                        }
                        else
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.OP_PROCESS_CANCEL_RESPONSE;
                        }
                        Diagnostic.Common.Logging.LogFile.LogInfo(" .. complete");
                        break;
                    // Reads the abort reply. A success goes straight to CLEAN_UP, skipping both
                    // the COMPLETE and the FAILED messages. ABORT_COMMAND_INVALID_STATE and any
                    // other status that is not SUCCESS end as errors.
                    case BootLoaderUpdateState.OP_PROCESS_CANCEL_RESPONSE:
                        Diagnostic.Common.Logging.LogFile.LogInfo("PROCESS CANCEL COMMAND RESPONSE");
                        if (FirmwareActionResponse != ProtocolMsgType.READ)
                        { // Error...
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader did not respond to OP_PROCESS_CANCEL_RESPONSE with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader did not respond to OP_PROCESS_CANCEL_RESPONSE with READ_ACK: Response = "
                                + FirmwareActionResponse.ToString();
                        }
                        else if (FirmwareStatusResponse == BootLoaderStatus.ABORT_COMMAND_INVALID_STATE)
                        {
                            // Named separately so the error text says the application burn could
                            // not be aborted.
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader cannot Abort the APPLICATION BURN Command: response = "
                                + FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader cannot Abort the APPLICATION BURN Command: response = "
                                + FirmwareStatusResponse.ToString();
                        }
                        else if (FirmwareStatusResponse != BootLoaderStatus.SUCCESS)
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.ERROR_CANCELLING_UPDATE;
                            Diagnostic.Common.Logging.LogFile.LogWarning(hereIam + " =====================================");
                            Diagnostic.Common.Logging.LogFile.LogWarning(" " + this.FirmwareMachineState.ToString() + " Error:");
                            Diagnostic.Common.Logging.LogFile.LogWarning("The Bootloader responded to OP_PROCESS_CANCEL_RESPONSE with " + FirmwareStatusResponse.ToString());
                            Diagnostic.Common.Logging.LogFile.LogWarning("= Cannot continue.");
                            Diagnostic.Common.Logging.LogFile.LogWarning("");
                            this.FirmwareErrorString = "The Bootloader responded to OP_PROCESS_CANCEL_RESPONSE with " + FirmwareStatusResponse.ToString();
                        }
                        else // Response verified
                        {
                            this.FirmwareMachineState = BootLoaderUpdateState.CLEAN_UP;
                        }
                        Diagnostic.Common.Logging.LogFile.LogInfo(" .. complete");
                        break;
                    // Ends both the success and the failure paths. After this call,
                    // BeginFirmwareUpdate is accepted again.
                    case BootLoaderUpdateState.CLEAN_UP:
                        Diagnostic.Common.Logging.LogFile.LogInfo("");
                        this.FirmwareMachineState = BootLoaderUpdateState.NONE;
                        break;
                    // Idle. Calling ProcessFirmwareState in NONE changes nothing, so a caller may
                    // keep calling it.
                    case BootLoaderUpdateState.NONE:
                        // Do nothing..
                        break;
                    default:
                        Diagnostic.Common.Logging.LogFile.LogInfo(hereIam, " CANCELLING: Unknown FirmwareMachineState: " + FirmwareMachineState.ToString());
                        // An unlisted state returns to NONE directly, without CLEAN_UP or the
                        // FAILED message.
                        this.FirmwareMachineState = BootLoaderUpdateState.NONE;
                        break;
                }
            } // public void ProcessFirmwareState()
        } // public class clsSendFirmwareStateMachine

        /// <summary>
        /// Parses one reply, byte by byte, after a request was sent. A write is answered by ACK
        /// then ACK (WRITE_ACK), or by ACK then byte 22 (NACK). A read is answered by ACK, byte 0,
        /// then a frame of read flag, size, three IDs, payload and checksum. The caller feeds bytes
        /// to ProcessByteStateMachine until it returns false, then reads currentState and
        /// messageType. Bytes fed after that fall to the default case.
        /// </summary>
        public class clsReceiveStateMachine
        {
            /// <summary>
            /// Public and writable. Parsing ends in COMPLETE or BAD_BYTE_RECEIVED, and neither of
            /// those has a case of its own.
            /// </summary>
            public ProtocolMsgState
                currentState;
            /// <summary>
            /// Copy of currentState, taken after each byte.
            /// </summary>
            public ProtocolMsgState
                pmsFinalStateForLogger;
            /// <summary>
            /// NO_RESPONSE until a byte decides it. READ is set as soon as byte 0 arrives, before
            /// the frame is checked, and is replaced by BAD_CHECKSUM or UNEXPECTED_BYTE if a later
            /// byte fails.
            /// </summary>
            public ProtocolMsgType
               messageType;
            /// <summary>
            /// State name before the latest byte. LastByteResult and LastStateResult hold the state
            /// and message type after it; all three are text for diagnostics.
            /// </summary>
            public string
                LastState { get; set; } = "";
            public string
                LastByteResult { get; set; } = "";
            public string
                LastStateResult { get; set; } = "";
            /// <summary>
            /// Payload bytes still to come. It is set to the size byte minus 3 and counted down in
            /// WAIT_FOR_PAYLOAD; a size of 4 gives 1.
            /// </summary>
            private int 
                expectedPayloadLength;
            public string
                stringFinalStateDescription;
            /// <summary>
            /// Every byte received, including the ACK, the address byte and the checksum. It is
            /// kept even after an error.
            /// </summary>
            public List<byte>
                lsFullResponse;
            /// <summary>
            /// Only the checksummed bytes: read flag, size, IDs and payload, without the ACK, the
            /// address byte or the checksum. This is the same range Encode sums.
            /// </summary>
            public List<byte>
                lsMessageOnly;

            /// <summary>
            /// Starts waiting for the leading ACK, with empty lists and no message type.
            /// </summary>
            public clsReceiveStateMachine() // Constructor
            {
                this.stringFinalStateDescription = "";
                this.currentState = ProtocolMsgState.WAIT_FOR_ACK;
                this.pmsFinalStateForLogger = currentState;
                this.lsFullResponse = new List<byte>();
                this.lsMessageOnly = new List<byte>();
                this.messageType = ProtocolMsgType.NO_RESPONSE;
                this.expectedPayloadLength = 0;
            } // public clsReceiveStateMachine()

            /// <summary>
            /// Consumes one byte and returns true while more bytes are needed. False means the
            /// reply is finished, either COMPLETE or BAD_BYTE_RECEIVED. boolReadingNotWriting picks
            /// which reply shape is allowed. For the read reply 6, 0, 128, 4, 1, 2, 3, 9, c, true
            /// is returned for the first eight bytes and false for c. The reply is COMPLETE only if
            /// c equals (128+4+1+2+3+9) mod 256 = 147.
            /// </summary>
            public bool ProcessByteStateMachine(byte receivedByte, bool boolReadingNotWriting)
            {
                string hereIam = System.Reflection.MethodBase.GetCurrentMethod().Name;
                bool boolMoreBytesRequired = false;
                // Recorded before the switch, so it names the state this byte was judged in.
                LastState = currentState.ToString();
                // Dance to the state machine...
                switch (this.currentState)
                {
                    case ProtocolMsgState.WAIT_FOR_ACK:
                        // Only 6 is accepted as the first byte. Any other byte ends the reply at
                        // once as UNEXPECTED_BYTE.
                        if (receivedByte == 6) // Valid ACK Response, Transition..
                        {
                            this.currentState = ProtocolMsgState.WAIT_FOR_ACK_OR_NACK_OR_MAC_ID;
                            boolMoreBytesRequired = true;
                        }
                        else
                        { // Error
                            currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                            messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        }
                        // Every case appends the byte to lsFullResponse, whether the byte was
                        // accepted or not.
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case ProtocolMsgState.WAIT_FOR_ACK_OR_NACK_OR_MAC_ID:
                        // A second 6 only completes a write. During a read it is an error, since a
                        // read reply must carry byte 0 here.
                        if (receivedByte == 6) // ACK
                        {
                            if (!boolReadingNotWriting)
                            { // Writing Operation! Successful Write Response
                                currentState = ProtocolMsgState.COMPLETE; // We're done here..
                                messageType = ProtocolMsgType.WRITE_ACK; // Successful Write Response
                            }
                            else
                            { // Error, invalid message for the operation
                                currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                                messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                            }
                        }
                        else if (receivedByte == 22) // NACK
                        {
                            // Byte 22 completes the reply as NACK for reads and writes alike, and
                            // false is returned.
                            currentState = ProtocolMsgState.COMPLETE; // We're done here..
                            messageType = ProtocolMsgType.NACK; // Control Function Returned a NACK (Data Rejected)
                        }
                        else if (receivedByte == 0) // Master Address is my MAC ID, this is a read or stream operation
                        {
                            // Byte 0 starts a read reply's frame. During a write it is an error,
                            // so a write can end only in WRITE_ACK or NACK.
                            if (!boolReadingNotWriting)
                            { // ERROR, Invalid message for the operation
                                currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                                messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                            }
                            else
                            { // Valid read response
                                currentState = ProtocolMsgState.WAIT_FOR_RW_FLAG;
                                messageType = ProtocolMsgType.READ;
                                boolMoreBytesRequired = true;
                            }
                        }
                        else
                        {
                            currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                            messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case ProtocolMsgState.WAIT_FOR_RW_FLAG:
                        // Only 128 is accepted as the flag, and only during a read. It becomes the
                        // first byte of lsMessageOnly because it lies inside the checksum range.
                        if (receivedByte == 128) // Reading flag
                        {
                            if (!boolReadingNotWriting)
                            { // Error, Invalid response for the Msg Type..
                                currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                                messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                            }
                            else
                            {
                                currentState = ProtocolMsgState.WAIT_FOR_MSIZE_1_OF_1;
                                boolMoreBytesRequired = true;
                                this.lsMessageOnly.Add(receivedByte); // Include the read flag, it is part of the checksum
                            }
                        }
                        else
                        {
                            currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                            messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    // The size byte counts the three IDs plus the payload, so
                    // expectedPayloadLength is size - 3; a size of 5 leaves two payload bytes. The
                    // size byte also joins lsMessageOnly, since it is checksummed.
                    case ProtocolMsgState.WAIT_FOR_MSIZE_1_OF_1:
                        // Expect Payload = 3 (Class ID + Instance ID + Attribute ID) + n
                        // Receive Packet Size = Payload+1 (checksum).
                        this.expectedPayloadLength = receivedByte - 3;
                        boolMoreBytesRequired = true;
                        this.currentState = ProtocolMsgState.WAIT_FOR_CLASS_ID;
                        this.lsMessageOnly.Add(receivedByte);
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case ProtocolMsgState.WAIT_FOR_CLASS_ID:
                    case ProtocolMsgState.WAIT_FOR_INST_ID:
                    case ProtocolMsgState.WAIT_FOR_ATTR_ID:
                        boolMoreBytesRequired = true;
                        this.lsMessageOnly.Add(receivedByte);
                        this.lsFullResponse.Add(receivedByte);
                        // Relies on WAIT_FOR_CLASS_ID, WAIT_FOR_INST_ID, WAIT_FOR_ATTR_ID and
                        // WAIT_FOR_PAYLOAD being declared consecutively in ProtocolMsgState.
                        // Reordering that enum would send the parser to the wrong state.
                        this.currentState++; // Next state is always the next one: CLASS_ID -> INST_ID, INST_ID -> ATTR_ID, ATTR_ID -> Payload
                        break;
                    case ProtocolMsgState.WAIT_FOR_PAYLOAD:
                        // A size byte of 3 or less leaves the count at zero or below. The byte
                        // after the attribute ID then lands in the else branch and the reply fails
                        // as UNEXPECTED_BYTE, so a read reply must carry at least one payload
                        // byte.
                        if (this.expectedPayloadLength > 0)
                        {
                            boolMoreBytesRequired = true;
                            this.lsMessageOnly.Add(receivedByte);
                            this.expectedPayloadLength--;
                            if (this.expectedPayloadLength == 0)
                            { // Last Byte of payload..Next is checksum..
                                // The last payload byte still returns true, because the checksum
                                // byte has yet to come.
                                currentState = ProtocolMsgState.WAIT_FOR_CHKSUM;
                            }
                        }
                        else
                        { // Error, Invalid response for the Msg Type..
                            if (expectedPayloadLength <= 0)
                            {
                                currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                                messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                            }
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case ProtocolMsgState.WAIT_FOR_CHKSUM:
                        // Recomputes the sum over lsMessageOnly, the same range Encode sums on the
                        // sending side, and compares it with the received byte. A match leaves
                        // messageType as READ.
                        byte ExpectedChecksumRcvd = clsStateMachines.CalculateChecksum(lsMessageOnly.ToArray());
                        if (ExpectedChecksumRcvd == receivedByte)
                        {
                            currentState = ProtocolMsgState.COMPLETE;
                        }
                        else
                        {
                            LogFile.LogWarning(hereIam,
                                String.Format("Checksum error:  Expected {0}, Received {1}", ExpectedChecksumRcvd, receivedByte));
                            currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                            messageType = ProtocolMsgType.BAD_CHECKSUM;
                            // On a mismatch the collected message is dropped, while lsFullResponse
                            // keeps the raw bytes for diagnostics.
                            lsMessageOnly.Clear();
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    // Reached for any byte after COMPLETE or BAD_BYTE_RECEIVED. The message stays
                    // bad, and the byte is logged and appended to lsFullResponse.
                    default:
                        LogFile.LogWarning(hereIam, String.Format("Unexpected Byte: {0}, unexpected State: {1}", receivedByte, currentState));
                        currentState = ProtocolMsgState.BAD_BYTE_RECEIVED;
                        messageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        this.lsMessageOnly.Clear();
                        this.lsFullResponse.Add(receivedByte);
                        break;
                } // switch( currentState )
                // Runs for every byte, so these fields always match the state after the latest
                // call.
                pmsFinalStateForLogger = currentState;
                LastByteResult = currentState.ToString();
                LastStateResult = messageType.ToString();
                return (boolMoreBytesRequired);
            } // public bool ProcessByteStateMachine( byte receivedByte, bool boolReadingNotWriting )
        } // public class clsReceiveStateMachine

        /// <summary>
        /// Streaming messages are broadcast from devices at a defined data rate. If a
        /// message is missed, it is discarded and a new message is read at the next
        /// streaming interval. 
        /// </summary>
        public class clsStreamingDataStateMachine
        {
            /// <summary>
            /// CurrentState advances with each byte. FinalState copies it after each call, and
            /// PreviousState holds the state from before the latest byte.
            /// </summary>
            public StreamingMsgState CurrentState;
            public StreamingMsgState FinalState;
            public StreamingMsgState PreviousState;
            public ProtocolMsgType MessageType;
            /// <summary>
            /// Payload bytes still expected: the size byte minus 3, counted down per payload byte.
            /// </summary>
            private int ExpectedPayloadLength;
            /// <summary>
            /// The value the frame's first byte must equal, fixed at construction.
            /// </summary>
            private byte ExpectedMacID;
            /// <summary>
            /// lsFullResponse takes every byte, lsMessageOnly the checksummed range from the read
            /// flag to the last payload byte, and lsDataOnly just the payload bytes.
            /// </summary>
            public List<byte> lsFullResponse;
            public List<byte> lsMessageOnly;
            public List<byte> lsDataOnly;

            public bool
                IsValid;

            /// <summary>
            /// Creates a parser for frames from one device. It waits for that device's MAC ID, with
            /// empty lists and NO_RESPONSE.
            /// </summary>
            public clsStreamingDataStateMachine(byte TargetMacID) // Constructor
            {
                this.CurrentState = StreamingMsgState.WAIT_FOR_MAC;
                this.FinalState = CurrentState;
                this.PreviousState = CurrentState;
                this.MessageType = ProtocolMsgType.NO_RESPONSE;
                this.ExpectedPayloadLength = 0;
                this.ExpectedMacID = TargetMacID;
                this.lsFullResponse = new List<byte>();
                this.lsMessageOnly = new List<byte>();
                this.lsDataOnly = new List<byte>();
            } // public clsStreamingDataStateMachine()

            /// <summary>
            /// The same frame parser as clsReceiveStateMachine, but without the leading ACK and
            /// address byte: a frame is the expected MAC ID, then 128, size, three IDs, payload and
            /// checksum. Returns true while more bytes are needed. With size 5, the frame MAC, 128,
            /// 5, c, i, a, d1, d2, chk gives true for eight bytes and false for chk, and lsDataOnly
            /// then holds d1 and d2.
            /// </summary>
            public bool ProcessByteStateMachine_ReturnMoreBytesRequired(byte receivedByte)
            {
                string hereIam = System.Reflection.MethodBase.GetCurrentMethod().Name;
                bool MoreBytesRequired = false;
                PreviousState = CurrentState;
                // Dance to the state machine...
                switch (this.CurrentState)
                {
                    case StreamingMsgState.WAIT_FOR_MAC: // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        // Any other first byte fails the frame at once. A caller that starts
                        // mid-frame gets BAD_BYTE_RECEIVED on the first byte, unless that byte
                        // happens to equal the MAC ID.
                        if (receivedByte == ExpectedMacID) // Valid Response, Transition..
                        {
                            CurrentState = StreamingMsgState.WAIT_FOR_READ_FLAG;
                            MoreBytesRequired = true;
                        }
                        else
                        {
                            CurrentState = StreamingMsgState.BAD_BYTE_RECEIVED;
                            MessageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case StreamingMsgState.WAIT_FOR_READ_FLAG:  // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        // There is no read/write choice here: 128 is the only accepted flag.
                        if (receivedByte == 128) // Reading flag
                        {
                            CurrentState = StreamingMsgState.WAIT_FOR_MSIZE_1_OF_1;
                            MoreBytesRequired = true;
                            this.lsMessageOnly.Add(receivedByte); // Include the read flag, it is part of the checksum
                        }
                        else
                        {
                            CurrentState = StreamingMsgState.BAD_BYTE_RECEIVED;
                            MessageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    // Size minus 3 gives the payload count, as in the reply parser. A size of 3 or
                    // less fails at the first byte after the attribute ID.
                    case StreamingMsgState.WAIT_FOR_MSIZE_1_OF_1:  // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        // Expect Payload = 3 (Class ID + Instance ID + Attribute ID) + n
                        // Receive Packet Size = Payload+1 (checksum).
                        this.ExpectedPayloadLength = receivedByte - 3;
                        MoreBytesRequired = true;
                        this.CurrentState = StreamingMsgState.WAIT_FOR_CLASS_ID;
                        this.lsMessageOnly.Add(receivedByte);
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    case StreamingMsgState.WAIT_FOR_CLASS_ID:  // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                    case StreamingMsgState.WAIT_FOR_INST_ID: // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                    case StreamingMsgState.WAIT_FOR_ATTR_ID: // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        MoreBytesRequired = true;
                        this.lsMessageOnly.Add(receivedByte);
                        this.lsFullResponse.Add(receivedByte);
                        // Depends on WAIT_FOR_CLASS_ID through WAIT_FOR_PAYLOAD being declared
                        // consecutively in StreamingMsgState.
                        this.CurrentState++; // Next state is always the next one: CLASS_ID -> INST_ID, INST_ID -> ATTR_ID, ATTR_ID -> Payload
                        break;
                    case StreamingMsgState.WAIT_FOR_PAYLOAD:  // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        if (this.ExpectedPayloadLength > 0)
                        {
                            MoreBytesRequired = true;
                            this.lsMessageOnly.Add(receivedByte); // Add the byte to MessageOnly to compute the checksum
                            // Only payload bytes go here, so after COMPLETE the list holds exactly
                            // size - 3 bytes.
                            this.lsDataOnly.Add(receivedByte); // Add the data bytes to another list to save them.
                            this.ExpectedPayloadLength--;
                            if (this.ExpectedPayloadLength == 0)
                            { // Last Byte of payload..Next is checksum..
                                CurrentState = StreamingMsgState.WAIT_FOR_CHKSUM;
                            }
                        }
                        else
                        { // Error, Invalid response for the Msg Type..
                            if (ExpectedPayloadLength <= 0)
                            {
                                CurrentState = StreamingMsgState.BAD_BYTE_RECEIVED;
                                MessageType = ProtocolMsgType.UNEXPECTED_BYTE;
                            }
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    // Checks the sum of lsMessageOnly against the last byte. A match gives
                    // COMPLETE while MessageType stays NO_RESPONSE, since this parser never sets a
                    // success type. lsDataOnly keeps its bytes even on a checksum failure, so only
                    // CurrentState tells whether they are usable.
                    case StreamingMsgState.WAIT_FOR_CHKSUM:  // Streaming Packet Format: [ 10, 128, 23, ,34,.....
                        byte ExpectedChecksumRcvd = clsStateMachines.CalculateChecksum(lsMessageOnly.ToArray());
                        if (ExpectedChecksumRcvd == receivedByte)
                        {
                            CurrentState = StreamingMsgState.COMPLETE;
                        }
                        else
                        {
                            LogFile.LogWarning(hereIam,
                                String.Format("Checksum error:  Expected {0}, Received {1}", ExpectedChecksumRcvd, receivedByte));
                            CurrentState = StreamingMsgState.BAD_BYTE_RECEIVED;
                            MessageType = ProtocolMsgType.BAD_CHECKSUM;
                            lsMessageOnly.Clear();
                        }
                        this.lsFullResponse.Add(receivedByte);
                        break;
                    // Any byte fed after the frame has finished lands here and leaves the frame
                    // bad.
                    default:
                        LogFile.LogWarning(hereIam, String.Format("Unexpected Byte: {0}, unexpected State: {1}", receivedByte, CurrentState));
                        CurrentState = StreamingMsgState.BAD_BYTE_RECEIVED;
                        MessageType = ProtocolMsgType.UNEXPECTED_BYTE;
                        this.lsMessageOnly.Clear();
                        this.lsFullResponse.Add(receivedByte);
                        break;
                } // switch( CurrentState )
                // Updated after every byte, so it matches CurrentState when the call returns.
                FinalState = CurrentState;
                return (MoreBytesRequired);
            } // public bool ProcessByteStateMachine_ReturnMoreBytesRequired()
        } // public class clsStreamingDataStateMachine
    } // public class clsStateMachines
} // namespace Diagnostic.Common.States
