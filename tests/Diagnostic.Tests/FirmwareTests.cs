using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States;
using DiagnosticGui.Events;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using Prism.Events;
using Xunit;
using static Diagnostic.Common.States.clsStateMachines;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The firmware update: an .enc file built here, sent through clsSendFirmwareStateMachine,
    /// DataService and clsCommunications to an in-test bootloader port; the pause rule of the
    /// update's details; and the status bar following an announced notifier's progress (the
    /// controller is announced so). FirmwareUpdateController performs each state's request; it does not load
    /// here (its type names FirmwareViewModel, whose fields are WPF colours), so Step below makes
    /// the request the controller makes in that state, and the file is read in the controller's
    /// order.
    /// </summary>
    public class FirmwareTests
    {
        private static readonly byte[] Crc = { 0x3A, 0xC5 };
        private static readonly byte[] Iv = Enumerable.Range(0x10, 16).Select(x => (byte) x).ToArray();
        private static readonly byte[] Key = Enumerable.Range(0, 128).Select(x => (byte) (255 - x)).ToArray();
        private static readonly byte[] Payload = Enumerable.Range(0, 256).Select(x => (byte) (x * 7)).ToArray();

        [Fact]
        public void EncryptedFileIsSentInPacketsWithAPageBurnAfterEachPage()
        {
            var meter = new Bootloader();

            var fw = Run(meter);

            Assert.Null(fw.FirmwareErrorString);
            Assert.Equal(new[] { Crc, Iv, Key, Payload }, new[] { fw.baFirmwarePaddedFileCRC, fw.FirmwareAESIV, fw.FirmwareRSAEncryptedAESKey, fw.baFirmwareEncryptedAllBytes });
            // 256 payload bytes: 8 packets of 32, 2 pages of 128.
            Assert.Equal((8, 2), (fw.FirmwarePacketsFile, fw.FirmwarePagesFile));
            Assert.Equal(new byte[] { 8, 0 }, meter.Written("fwuNumberPackets").Single());
            Assert.Equal(Key.Chunk(32), new[] { 1, 2, 3, 4 }.Select(i => meter.Written("fwuRSAEncryptedAESKeyP" + i).Single()));
            Assert.Equal(Iv, meter.Written("fwuAESEncryptionIV").Single());
            Assert.Equal(Payload.Chunk(32), meter.Written("fwuDataPacket"));
            Assert.Equal(Crc, meter.Written("fwuApplicationCRC").Single());
            // Download, erase, a page burn after packets 4 and 8, check CRC, burn, verify.
            Assert.Equal(new[] { "fwuAction=1", "fwuAction=8", "fwuDataPacket", "fwuDataPacket", "fwuDataPacket", "fwuDataPacket", "fwuAction=4",
                "fwuDataPacket", "fwuDataPacket", "fwuDataPacket", "fwuDataPacket", "fwuAction=4", "fwuAction=5", "fwuAction=6", "fwuAction=9" },
                meter.Sent.Where(x => x.StartsWith("fwuAction") || x == "fwuDataPacket"));
        }

        [Fact]
        public void RefusedRequestsEndTheUpdateAndAFailedPageBurnIsRetried()
        {
            // The first burn of page 1 fails to write flash: the burn (not the packets) is sent again.
            // Status reads: target, erase, then the first page burn.
            var meter = new Bootloader { Status = sent => sent.Count(x => x == "fwuStatus") == 3 ? BootLoaderStatus.FLASH_WRITE_FAILURE : BootLoaderStatus.SUCCESS };
            Assert.Null(Run(meter).FirmwareErrorString);
            Assert.Equal(3, meter.Sent.Count(x => x == "fwuAction=4"));
            Assert.Equal(8, meter.Sent.Count(x => x == "fwuDataPacket"));

            // A refused packet: nothing more is sent to the meter.
            meter = new Bootloader { Refuse = sent => sent.Count(x => x == "fwuDataPacket") == 3 };
            var fw = Run(meter);
            Assert.StartsWith("The Bootloader cannot receive the packet", fw.FirmwareErrorString);
            Assert.Equal("fwuDataPacket", meter.Sent.Last());

            // A refused CRC check command ends the update rather than repeating it.
            meter = new Bootloader { Refuse = sent => sent.Last() == "fwuAction=5" };
            fw = Run(meter);
            Assert.StartsWith("The Bootloader responded to the CHECK_APP_CRC command", fw.FirmwareErrorString);
            Assert.Equal("fwuAction=5", meter.Sent.Last());
        }

        [Fact]
        public void CancelSendsAbortAndEndsTheUpdate()
        {
            var meter = new Bootloader();
            var fw = Run(meter, cancelAfterPackets: 2);

            Assert.Null(fw.FirmwareErrorString);
            Assert.Equal(2, meter.Sent.Count(x => x == "fwuDataPacket"));
            Assert.Equal(new[] { "fwuAction=3", "fwuStatus" }, meter.Sent.TakeLast(2));

            // The bootloader cannot abort now: the cancel ends in the error path.
            meter = new Bootloader { Status = sent => sent.Contains("fwuAction=3") ? BootLoaderStatus.ABORT_COMMAND_INVALID_STATE : BootLoaderStatus.SUCCESS };
            fw = Run(meter, cancelAfterPackets: 2);
            Assert.StartsWith("The Bootloader cannot Abort", fw.FirmwareErrorString);
        }

        [Fact]
        public void PausedUpdateStaysActiveSoItCanResumeOrBeCancelled()
        {
            var details = new FirmwareStateDetailsViewModel { UpdateActive = true };

            details.UpdatePaused = true;
            Assert.True(details.UpdateActive);

            details.UpdateCanceled = true;
            Assert.False(details.UpdateActive || details.UpdatePaused);

            details.UpdateActive = true;
            Assert.False(details.UpdateCanceled);
        }

        [Fact]
        public void StatusBarShowsAnAnnouncedNotifiersProgressUntilItIsDisposed()
        {
            var events = new EventAggregator();
            var statusBar = new StatusBarViewModel(null, events);
            var notifier = new RecordOperationsService(null, null, null, null);

            // Announced twice, as each update announces the controller: the handlers are added once.
            events.GetEvent<ActivityNotifierEvent>().Publish(notifier);
            events.GetEvent<ActivityNotifierEvent>().Publish(notifier);
            notifier.ActivityHandler(notifier, new ActivityArgs(true));
            notifier.ActivityProgressHandler(notifier, new ActivityProgressEventArgs("Updating firmware", 40, null));
            Assert.Equal((true, 40, "Updating firmware"), (statusBar.IsBusy, statusBar.Progress, statusBar.ActivityMessage));

            notifier.ActivityHandler(notifier, new ActivityArgs(false));
            Assert.Equal((false, 0), (statusBar.IsBusy, statusBar.Progress));

            notifier.OnDisposeAction(notifier);
            Assert.Null(notifier.ActivityHandler);
            Assert.Null(notifier.ActivityProgressHandler);
        }

        /// <summary>
        /// Drives the machine as the controller's Begin does: one state's request, then one step,
        /// until it is back at NONE.
        /// </summary>
        private static clsSendFirmwareStateMachine Run(Bootloader meter, int cancelAfterPackets = -1)
        {
            string path = Path.GetTempFileName();
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Crc.Length);
                file.Write(Iv.Length);
                file.Write(Key.Length);
                file.Write(Crc);
                file.Write(Iv);
                file.Write(Key);
                file.Write(Payload);
            }

            try
            {
                var service = meter.Service();
                var fw = new clsSendFirmwareStateMachine(path);
                fw.BeginFirmwareUpdate();
                for (int steps = 0; fw.FirmwareMachineState != BootLoaderUpdateState.NONE; steps++)
                {
                    Assert.True(steps < 500, "The update does not end: " + fw.FirmwareMachineState);
                    if (meter.Sent.Count(x => x == "fwuDataPacket") == cancelAfterPackets && fw.FirmwareMachineState == BootLoaderUpdateState.LOC_LOOP_CHECK_PAGE_FULL)
                    {
                        cancelAfterPackets = -1;
                        fw.OperatorCancelingFirmwareUpdate();
                        continue;
                    }

                    Step(fw, service);
                    fw.ProcessFirmwareState();
                }

                return fw;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static void Step(clsSendFirmwareStateMachine fw, DataService service)
        {
            ProtocolMsgType response = 0;
            clsDataContainer value = null;
            void Write(string field, byte[] bytes, bool writeOnly = true)
            {
                service.WriteAttribute(new DataField(field), bytes, writeOnly, out response);
                fw.FirmwareActionResponse = response;
            }
            void Read(string field)
            {
                service.ReadAttribute(field, out value, out response);
                fw.FirmwareActionResponse = response;
                if (field == "fwuStatus")
                    fw.FirmwareStatusResponse = (BootLoaderStatus) value.Uint8type;
            }

            switch (fw.FirmwareMachineState)
            {
                case BootLoaderUpdateState.CONNECTION:
                    clsGlobals.DeviceType = DeviceType.BOOTLOADER_SAME70;
                    break;
                case BootLoaderUpdateState.CONNECT_WRITE_TO_CONFIRM_TARGET:
                    Read("fwuTargetDeviceType");
                    Write("fwuTargetDeviceType", value.Bytearray);
                    break;
                case BootLoaderUpdateState.CONNECT_REQUEST_TARGET_WRITE_STATUS:
                case BootLoaderUpdateState.LOC_APP_ERASE_CHECK_STATUS:
                case BootLoaderUpdateState.LOC_PAGE_BURN_REQUEST_PAGE_BURN_STATUS:
                case BootLoaderUpdateState.LOCAL_APP_REQUEST_APP_CRC_STATUS:
                case BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_BURN_STATUS:
                case BootLoaderUpdateState.LOCAL_APP_BURN_REQUEST_VERIFY_STATUS:
                case BootLoaderUpdateState.OP_PROCESS_CANCEL_RESPONSE:
                    Read("fwuStatus");
                    break;
                case BootLoaderUpdateState.LOC_APP_SEND_DOWNLOAD_CMD: Write("fwuAction", new byte[] { 1 }); break;
                case BootLoaderUpdateState.LOC_APP_ERASE_SEND: Write("fwuAction", new byte[] { 8 }); break;
                case BootLoaderUpdateState.LOC_PAGE_BURN_SEND_PAGE_BURN: Write("fwuAction", new byte[] { 4 }); break;
                case BootLoaderUpdateState.LOCAL_APP_SEND_CHECK_APP_CRC: Write("fwuAction", new byte[] { 5 }); break;
                case BootLoaderUpdateState.LOCAL_APP_BURN_SEND_BURN: Write("fwuAction", new byte[] { 6 }); break;
                case BootLoaderUpdateState.LOCAL_APP_BURN_SEND_VERIFY: Write("fwuAction", new byte[] { 9 }); break;
                case BootLoaderUpdateState.OP_SEND_CANCEL: Write("fwuAction", new byte[] { 3 }); break;
                case BootLoaderUpdateState.LOC_APP_READ_PAGE_SIZE:
                    Read("fwuPageBurnSize");
                    fw.FirmwarePageBurnSize_bytes = value.Uint16type;
                    break;
                case BootLoaderUpdateState.LOC_APP_LOAD_ENCRYPTED_FILE:
                    // Three little-endian lengths (CRC, IV, key), those blocks, then the payload.
                    byte[] bytes = File.ReadAllBytes(fw.FirmwareEncryptedFile);
                    int crc = clsConfig.ByteArrayToLittleEndianInt(bytes, 0), iv = clsConfig.ByteArrayToLittleEndianInt(bytes, 4), key = clsConfig.ByteArrayToLittleEndianInt(bytes, 8);
                    fw.baFirmwarePaddedFileCRC = clsConfig.ByteArraySubarray(bytes, 12, crc);
                    fw.FirmwareAESIV = clsConfig.ByteArraySubarray(bytes, 12 + crc, iv);
                    fw.FirmwareRSAEncryptedAESKey = clsConfig.ByteArraySubarray(bytes, 12 + crc + iv, key);
                    fw.baFirmwareEncryptedAllBytes = bytes.Skip(12 + crc + iv + key).ToArray();
                    fw.FirmwareEncryptedFileValid = fw.boolFirmwarePaddedUnencryptedCRCLoadedFromFile = true;
                    break;
                case BootLoaderUpdateState.LOC_APP_PROCESS_APP_STATISTICS:
                    fw.FirmwareBytesFile = fw.baFirmwareEncryptedAllBytes.Length;
                    fw.FirmwarePacketsFile = fw.FirmwareBytesFile / fw.FirmwarePacketSize_bytes;
                    fw.FirmwarePagesFile = fw.FirmwareBytesFile / fw.FirmwarePageBurnSize_bytes;
                    fw.FirmwareFileInitializeSuccessful = fw.FirmwareBytesFile % fw.FirmwarePageBurnSize_bytes == 0;
                    break;
                case BootLoaderUpdateState.LOC_APP_SEND_TOTAL_PACKETS:
                    Write("fwuNumberPackets", BitConverter.GetBytes((ushort) fw.FirmwarePacketsFile), false);
                    break;
                case BootLoaderUpdateState.LOC_APP_READ_FLASH_ERASE_ACTION_8_DELAY: Read("fwuFlashEraseDelay"); break;
                case BootLoaderUpdateState.LOC_APP_READ_CALC_TEMPAREA_CRC_ACTION_5_TIMEOUT: Read("fwuTempCalcCRCTimeout"); break;
                case BootLoaderUpdateState.LOC_APP_READ_APP_FULL_BURN_PROCESS_ACTION_6_DELAY: Read("fwuAppBurnDelay"); break;
                case BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_KEY:
                    for (int i = 0; i < 4 && response != ProtocolMsgType.NACK; i++)
                        Write("fwuRSAEncryptedAESKeyP" + (i + 1), clsConfig.ByteArraySubarray(fw.FirmwareRSAEncryptedAESKey, i * 32, 32));
                    fw.RSAEncryptedAESKeySendSuccess = fw.FirmwareActionResponse == ProtocolMsgType.WRITE_ACK;
                    break;
                case BootLoaderUpdateState.LOC_APP_CRYPTO_SEND_IV: Write("fwuAESEncryptionIV", fw.FirmwareAESIV); break;
                case BootLoaderUpdateState.LOC_LOOP_SEND_PACKET:
                    Write("fwuDataPacket", clsConfig.GetPacketFromByteArray(fw.baFirmwareEncryptedAllBytes, fw.FirmwareLastPacketNumber, fw.FirmwarePacketSize_bytes));
                    break;
                case BootLoaderUpdateState.LOCAL_APP_SEND_CRC: Write("fwuApplicationCRC", fw.baFirmwarePaddedFileCRC); break;
                case BootLoaderUpdateState.LOCAL_APP_CRC_MISMATCH_REQUEST_CRC: fw.CRCMismatchInfo = ""; break;
            }
        }

        /// <summary>
        /// The bootloader's attributes (class 100) over an in-test port: reads answer the values
        /// below (fwuStatus from Status), writes are acknowledged unless Refuse says otherwise.
        /// Sent lists each request by attribute name, with the value for fwuAction.
        /// </summary>
        private sealed class Bootloader
        {
            private static readonly (string Name, AttributeDataType Type, int Length, byte[] Value)[] Attributes =
            {
                ("fwuTargetDeviceType", AttributeDataType.DATA_TYPE_UINT8, 1, new byte[] { 3 }),
                ("fwuStatus", AttributeDataType.DATA_TYPE_UINT8, 1, null),
                ("fwuAction", AttributeDataType.DATA_TYPE_UINT8, 1, new byte[] { 0 }),
                ("fwuPageBurnSize", AttributeDataType.DATA_TYPE_UINT16, 2, new byte[] { 128, 0 }),
                ("fwuNumberPackets", AttributeDataType.DATA_TYPE_UINT16, 2, new byte[] { 8, 0 }),
                ("fwuFlashEraseDelay", AttributeDataType.DATA_TYPE_UINT16, 2, new byte[] { 0, 0 }),
                ("fwuTempCalcCRCTimeout", AttributeDataType.DATA_TYPE_UINT16, 2, new byte[] { 0, 0 }),
                ("fwuAppBurnDelay", AttributeDataType.DATA_TYPE_UINT16, 2, new byte[] { 0, 0 }),
                ("fwuRSAEncryptedAESKeyP1", AttributeDataType.DATA_TYPE_BYTEARRAY, 32, null),
                ("fwuRSAEncryptedAESKeyP2", AttributeDataType.DATA_TYPE_BYTEARRAY, 32, null),
                ("fwuRSAEncryptedAESKeyP3", AttributeDataType.DATA_TYPE_BYTEARRAY, 32, null),
                ("fwuRSAEncryptedAESKeyP4", AttributeDataType.DATA_TYPE_BYTEARRAY, 32, null),
                ("fwuAESEncryptionIV", AttributeDataType.DATA_TYPE_BYTEARRAY, 16, null),
                ("fwuDataPacket", AttributeDataType.DATA_TYPE_BYTEARRAY, 32, null),
                ("fwuApplicationCRC", AttributeDataType.DATA_TYPE_UINT16, 2, null),
            };

            private readonly List<(string Name, byte[] Value)> writes = new List<(string, byte[])>();

            public Func<List<string>, BootLoaderStatus> Status { get; set; } = sent => BootLoaderStatus.SUCCESS;
            public Func<List<string>, bool> Refuse { get; set; } = sent => false;
            public List<string> Sent { get; } = new List<string>();

            public IEnumerable<byte[]> Written(string name) => writes.Where(x => x.Name == name).Select(x => x.Value);

            /// <summary>
            /// A data service connected to this port, the attributes as its loaded database.
            /// </summary>
            public DataService Service()
            {
                var fields = Attributes.Select((x, i) => new DataField(x.Name)
                {
                    cIDList = new clsIDList(100, 1, (byte) (i + 1)),
                    eDataType = x.Type,
                    intDataLength = x.Length,
                    ePermission = AttributeFieldPermission.READ_WRITE,
                    strAccessLevels = "RW,RW,RW",
                    saAccessLevels = new[] { "RW", "RW", "RW" },
                    strWriteState = "",
                    cWriteState = new clsWriteState("Test", x.Name, "")
                }).ToArray();
                var access = new AccessLevels { CurrentAccess = UserInterfaceAccessLevel.ADMIN };
                var service = new DataService(null, access, null);
                typeof(DataService).GetProperty(nameof(DataService.Database)).SetValue(service, TestDatabase.Create(fields));
                var link = new clsCommunications(new MeterPort(Answer), 255, null, access, service, null);
                Assert.True(link.OpenPort("COM9", 115200));
                service.SetCurrentConnection(link);
                return service;
            }

            /// <summary>
            /// Request: MAC, 0x80 read / 0x81 write, size, class, instance, attribute, payload, checksum.
            /// </summary>
            private IEnumerable<byte> Answer(IList<byte> request)
            {
                var attribute = Attributes[request[5] - 1];
                bool read = request[1] == 0x80;
                byte[] payload = request.Skip(6).Take(request[2] - 3).ToArray();
                Sent.Add(attribute.Name + (attribute.Name == "fwuAction" && !read ? "=" + payload[0] : ""));
                if (read)
                {
                    byte[] value = attribute.Name == "fwuStatus" ? new[] { (byte) Status(Sent) } : attribute.Value;
                    var message = new List<byte> { 0x80, (byte) (3 + value.Length), request[3], request[4], request[5] };
                    message.AddRange(value);
                    return new byte[] { 0x06, 0x00 }.Concat(message).Append(CalculateChecksum(message.ToArray()));
                }
                if (Refuse(Sent))
                    return new byte[] { 0x06, 0x16 };
                writes.Add((attribute.Name, payload));
                return new byte[] { 0x06, 0x06 };
            }
        }
    }
}
