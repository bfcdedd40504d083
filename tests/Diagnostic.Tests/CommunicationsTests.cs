using System;
using System.Collections.Generic;
using System.Linq;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Simulation.Communication.Port;
using DiagnosticGui;
using DiagnosticGui.ViewModels.Details;
using Prism.Events;
using Prism.Unity;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// Reads and writes through clsCommunications over an in-test port whose replies are built
    /// from the request bytes, as the meter builds them (and once over the simulated meter), and
    /// through DataService, which gates them on the attribute's rules.
    /// </summary>
    public class CommunicationsTests
    {
        private static readonly clsIDList PipeSize = new clsIDList(204, 1, 11);

        [Fact]
        public void EncodeFramesTheRequestAndSumsEverythingAfterTheMacId()
        {
            var frame = clsStateMachines.Encode(10, (byte) ProtocolReadWriteFlag.WRITE_FLAG, PipeSize, new List<byte> { 0xC2, 0x01 });

            // 129 + 5 + 204 + 1 + 11 + 194 + 1 = 545, and 545 mod 256 = 33
            Assert.Equal(new byte[] { 10, 0x81, 5, 204, 1, 11, 0xC2, 0x01, 33 }, frame);
            Assert.Equal(new byte[] { 10, 0x80, 3, 204, 1, 11, 91 }, clsStateMachines.Encode(10, 0x80, PipeSize));
        }

        [Fact]
        public void ReadIsAnsweredWithTheValue()
        {
            var port = new MeterPort(request => ReadReply(request, 0x2C, 0x01));
            var link = Open(port);

            Assert.True(Read(link, out var value, out var result));

            Assert.Equal(ProtocolMsgType.READ, result);
            Assert.Equal(300, value.Uint16type);
            Assert.Equal(new byte[] { 255, 0x80, 3, 204, 1, 11, 91 }, port.Requests.Single());
        }

        [Fact]
        public void WriteIsAcknowledgedOrRefused()
        {
            var port = new MeterPort(request => new byte[] { 0x06, 0x06 });
            var link = Open(port);
            Assert.True(link.ReadWriteAttribute("pipesize", PipeSize, false, new List<byte> { 0xC2, 0x01 }, 0, AttributeDataType.DATA_TYPE_UINT16, out _, out var written));
            Assert.Equal(ProtocolMsgType.WRITE_ACK, written);
            Assert.Equal(new byte[] { 255, 0x81, 5, 204, 1, 11, 0xC2, 0x01, 33 }, port.Requests.Single());

            // A NACK is the device's answer: it is not repeated.
            port = new MeterPort(request => new byte[] { 0x06, 0x16 });
            link = Open(port);
            Assert.False(link.ReadWriteAttribute("pipesize", PipeSize, false, new List<byte> { 0xFF, 0xFF }, 0, AttributeDataType.DATA_TYPE_UINT16, out _, out var refused));
            Assert.Equal(ProtocolMsgType.NACK, refused);
            Assert.Single(port.Requests);
        }

        [Fact]
        public void CorruptedRepliesAreRetried()
        {
            // One reply with a bad checksum, then a good one.
            int replies = 0;
            var port = new MeterPort(request => replies++ == 0 ? Corrupt(ReadReply(request, 0x2C, 0x01)) : ReadReply(request, 0x2C, 0x01));
            var link = Open(port);
            Assert.True(Read(link, out var value, out _));
            Assert.Equal(300, value.Uint16type);
            Assert.Equal(2, port.Requests.Count);

            // Always corrupted: each round stops at MaxCorruptedAttempts, then MAX_RETRIES.
            port = new MeterPort(request => Corrupt(ReadReply(request, (byte) port.Requests.Count, 0x01)));
            link = Open(port);
            link.MaxCorruptedAttempts = 3;
            link.MaxCorruptedCommsOverloopAttempts = 2;
            Assert.False(Read(link, out _, out var result));
            Assert.Equal(ProtocolMsgType.MAX_RETRIES, result);
            Assert.Equal(6, port.Requests.Count);

            // The same corrupted reply again and again ends a round sooner.
            port = new MeterPort(request => Corrupt(ReadReply(request, 0x2C, 0x01)));
            link = Open(port);
            link.MaxCorruptedCommsOverloopAttempts = 1;
            link.MaxDuplicateCorruptedReplies = 1;
            Assert.False(Read(link, out _, out _));
            Assert.Equal(2, port.Requests.Count);
        }

        [Fact]
        public void SilentMeterTimesOutAfterMaxNoCommsAttempts()
        {
            var port = new MeterPort(request => new byte[0]);
            var link = Open(port);
            link.MaxCommsAttempts = 5;
            link.MaxNoCommsAttempts = 3;

            Assert.False(Read(link, out var value, out var result));

            Assert.Null(value);
            Assert.Equal(ProtocolMsgType.NO_RESPONSE, result);
            Assert.Equal(3, port.Requests.Count);

            // A reply that stops part way is a TIMEOUT.
            port = new MeterPort(request => ReadReply(request, 0x2C, 0x01).Take(4));
            link = Open(port);
            link.MaxNoCommsAttempts = 1;
            Assert.False(Read(link, out _, out result));
            Assert.Equal(ProtocolMsgType.TIMEOUT, result);

            // Nothing is sent on a closed port.
            port = new MeterPort(request => ReadReply(request, 0x2C, 0x01));
            link = new clsCommunications(port, 255, null, null, null, null);
            Assert.False(Read(link, out _, out _));
            Assert.Empty(port.Requests);
        }

        [Fact]
        public void ExchangesAreCountedInTheCommunicationsLog()
        {
            var log = new CommunicationsLog("1.1.9", "COM7/115200", "Test", null);
            clsGlobals.CommsLogInUse = log;
            try
            {
                int count = 0;
                var port = new MeterPort(request => count++ switch
                {
                    0 => ReadReply(request, 0x2C, 0x01),
                    1 => ReadReply(new byte[] { 255, 0x80, 3, 204, 1, 12 }, 0x2C, 0x01),
                    2 => new byte[] { 0x06, 0x06 },
                    _ => new byte[0]
                });
                var link = Open(port);
                link.MaxCorruptedCommsOverloopAttempts = 1;
                link.MaxCorruptedAttempts = 1;
                link.MaxNoCommsAttempts = 1;

                Assert.True(Read(link, out _, out _));
                Assert.False(Read(link, out _, out _));
                Assert.True(link.ReadWriteAttribute("pipesize", PipeSize, false, new List<byte> { 1, 0 }, 0, AttributeDataType.DATA_TYPE_UINT16, out _, out _));
                Assert.False(Read(link, out _, out _));

                Assert.Equal(3, log.ErrorLog_lTotalReadAttempts);
                Assert.Equal(1, log.ErrorLog_lTotalReadSuccessful);
                Assert.Equal(1, log.ErrorLog_lTotalWriteAttempts);
                Assert.Equal(1, log.ErrorLog_lTotalWriteSuccessful);
                Assert.Equal(1, log.ErrorLog_lErrorReadTimeout);
                Assert.Equal((1, 4), (log.ErrorLog_lStartTxId, log.ErrorLog_lEndTxId));
                Assert.Equal((1, 3), (log.ErrorLog_lStartRxId, log.ErrorLog_lEndRxId));
                Assert.Equal(1, log.ErrorLog_lProtoclMsgTypeResults[(int) ProtocolMsgType.OUT_OF_SEQUENCE]);
                Assert.Equal(1, log.ErrorLog_lProtoclMsgTypeResults[(int) ProtocolMsgType.NO_RESPONSE]);

                // Closing (on Disconnect) counts the messages of the ID span.
                log.ErrorLog_CloseCommunicationsLog(false);
                Assert.Equal((4, 3), (log.ErrorLog_lTotalMessagesByTxID, log.ErrorLog_lTotalMessagesByRxID));
            }
            finally
            {
                clsGlobals.CommsLogInUse = null;
            }
        }

        [Fact]
        public void DataServiceReadsAndWritesWithinTheAttributeRules()
        {
            var access = new AccessLevels { CurrentAccess = UserInterfaceAccessLevel.USER };
            var service = Service(access, Field("PipeSize", PipeSize, ""), Field("MeterTag", new clsIDList(204, 1, 12), ">=10"));
            var port = new MeterPort(request => request[1] == 0x80 ? ReadReply(request, 0x2C, 0x01) : new byte[] { 0x06, 0x06 });
            service.SetCurrentConnection(Open(port));

            Assert.True(service.ReadAttribute("PipeSize", out var value, out var read));
            Assert.Equal((ProtocolMsgType.READ, (ushort) 300), (read, value.Uint16type));

            // USER may only read it; ADMIN may write it.
            Assert.False(service.WriteAttribute(new DataField("pipesize"), "450", true, out _));
            Assert.Single(port.Requests);
            access.CurrentAccess = UserInterfaceAccessLevel.ADMIN;
            Assert.True(service.WriteAttribute(new DataField("pipesize"), "450", true, out var written));
            Assert.Equal(ProtocolMsgType.WRITE_ACK, written);
            Assert.Equal(new byte[] { 255, 0x81, 5, 204, 1, 11, 0xC2, 0x01, 33 }, port.Requests.Last());

            // Out of its range: refused before anything is sent. In range it is written, in its
            // pick list or not (a page may offer values beside the list).
            var pipeSize = service.Database.dbMain["pipesize"];
            (pipeSize.decValMin, pipeSize.decValMax, pipeSize.strPickList, pipeSize.cPickList) = (-100, 60, "sizes", new PickList("sizes,10:Small,20:Large"));
            Assert.False(service.WriteAttribute(new DataField("pipesize"), "500", true, out _));
            Assert.True(service.WriteAttribute(new DataField("pipesize"), "20", true, out _));
            Assert.True(service.WriteAttribute(new DataField("pipesize"), "50", true, out _));
            Assert.Equal(new byte[] { 50, 0 }, port.Requests.Last()[6..8]);
            // The range is tested on the number that is written, whatever the computer's decimal
            // mark: "7,5" is written as 75.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.False(service.WriteAttribute(new DataField("pipesize"), "7,5", true, out _));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // Writable from manufacturing step 10 on; the device has no step yet.
            Assert.False(service.WriteAttribute(new DataField("metertag"), "7", true, out _));
            Assert.Equal(4, port.Requests.Count);
        }

        [Fact]
        public void IdentityIsReadFromTheSimulatedMeter()
        {
            DataField Simulated(string name, clsIDList ids, AttributeDataType type, int length, string value)
            {
                var field = Field(name, ids, "");
                field.eDataType = type;
                field.intDataLength = length;
                field.simDefault = value;
                field.simType = SimulationType.F;
                return field;
            }
            var access = new AccessLevels { CurrentAccess = UserInterfaceAccessLevel.USER };
            var service = Service(access,
                Simulated("macid", clsAttributeIDs.MacIDIDs, AttributeDataType.DATA_TYPE_UINT8, 1, "10"),
                Simulated("vendorid", new clsIDList(3, 1, 2), AttributeDataType.DATA_TYPE_UINT8, 1, "1"),
                Simulated("devicetype", new clsIDList(3, 1, 3), AttributeDataType.DATA_TYPE_UINT8, 1, "2"),
                Simulated("firmwareversion", new clsIDList(3, 1, 4), AttributeDataType.DATA_TYPE_BYTEARRAY, 3, "1.1.9"),
                Simulated("serialnumber", new clsIDList(3, 1, 5), AttributeDataType.DATA_TYPE_STRING, 16, "SN1234"),
                Simulated("modelnumber", new clsIDList(3, 1, 6), AttributeDataType.DATA_TYPE_STRING, 16, "M-100"));
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IResourceUtil), new ResourceUtil());
            var aggregator = new EventAggregator();
            var menuEvents = new List<DeviceTypeDetectedArgs>();
            aggregator.GetEvent<DeviceDetectedEvent>().Subscribe(menuEvents.Add);
            var link = new clsCommunications(new SerialPortSimulation(service, container), 255, null, access, service, aggregator);
            service.SetCurrentConnection(link);
            DeviceType detected = DeviceType.NONE;
            link.DeviceDetected += (sender, args) => detected = args.Type;

            Assert.True(link.OpenPort("COM0", 115200));
            Assert.True(link.ReadDefaultData());

            Assert.Equal((byte) 10, link.mbDefaultMacID);
            Assert.Equal(VendorID.DRANOVIA, link.meDefaultVendorID);
            Assert.Equal("1.1.9", link.msDefaultFirmwareVersion);
            Assert.Equal(("SN1234", "M-100"), (link.msDefaultSerialNumber, link.msDefaultModelNumber));
            Assert.Equal(DeviceType.MAGNETIC_PLATFORM, detected);
            Assert.Equal(DeviceType.MAGNETIC_PLATFORM, clsGlobals.DeviceType);
            // The menu is rebuilt only once the connect has accepted the device type.
            Assert.Empty(menuEvents);
            Assert.True(service.ReadAttribute("serialnumber", out var serial, out _));
            Assert.Equal("SN1234", serial.Stringtype);
        }

        [Fact]
        public void SimulationModeMakesThePortSearchOfferTheSimulatedPort()
        {
            // The Connect page's mode is set before any port is built; the USB search and the port
            // list then look for the simulated port instead of asking Windows.
            var details = new ConnectionDetailsViewModel();
            try
            {
                details.Mode = Mode.Simulation;
                Assert.True(clsConfig.ExtractCompareCommunicationPort("COM0", COMPortFunctions.GetList_String_OfExtendedCOMPortNames(), out string port, out _));
                Assert.Equal("COM0", port);

                details.Mode = Mode.Device;
                Assert.False(clsGlobals.IsSimulationActive);
            }
            finally
            {
                clsGlobals.IsSimulationActive = false;
            }
        }

        [Fact]
        public void FactoryModeIsSwitchedThroughTheFactoryPasswordAttribute()
        {
            var access = new AccessLevels { CurrentAccess = UserInterfaceAccessLevel.FACTORY };
            var service = Service(access, Field("FactoryPassword", new clsIDList(3, 1, 20), ""));
            var port = new MeterPort(request => request[1] == 0x80 ? ReadReply(request, 0, 0) : new byte[] { 0x06, 0x06 });
            var link = Open(port, access, service);

            // Off on the device, so it is read and then written as 1.
            Assert.True(clsConfig.DetectAndSetFactoryPassword(true, ProgramAction.DEVICE_CONNECTION, access.CurrentAccess, link, service.Database, out _));
            Assert.Equal(new byte[] { 255, 0x81, 5, 3, 1, 20, 1, 0, 159 }, port.Requests.Last());

            // TECH may only read the attribute: logging in is refused before anything is sent,
            // logging out is not.
            access.CurrentAccess = UserInterfaceAccessLevel.TECH;
            Assert.False(link.SetFactoryPassword_LoggedInState(true, out _));
            Assert.Equal(2, port.Requests.Count);
            Assert.True(link.SetFactoryPassword_LoggedInState(false, out _));
            Assert.Equal(new byte[] { 255, 0x81, 5, 3, 1, 20, 0, 0, 158 }, port.Requests.Last());
        }

        /// <summary>
        /// A data service holding the given fields as its loaded database.
        /// </summary>
        private static DataService Service(IAccessLevelService access, params DataField[] fields)
        {
            var service = new DataService(null, access, null);
            typeof(DataService).GetProperty(nameof(DataService.Database)).SetValue(service, TestDatabase.Create(fields));
            return service;
        }

        private static DataField Field(string name, clsIDList ids, string writeState)
        {
            return new DataField(name)
            {
                cIDList = ids,
                eDataType = AttributeDataType.DATA_TYPE_UINT16,
                intDataLength = 2,
                ePermission = AttributeFieldPermission.READ_WRITE,
                strAccessLevels = "R,R,RW",
                saAccessLevels = new[] { "R", "R", "RW" },
                strWriteState = writeState,
                cWriteState = new clsWriteState("Test", name, writeState)
            };
        }

        private static clsCommunications Open(MeterPort port, IAccessLevelService access = null, IDataService service = null)
        {
            var link = new clsCommunications(port, 255, null, access, service, null);
            Assert.True(link.OpenPort("COM7", 115200));
            return link;
        }

        private static bool Read(clsCommunications link, out clsDataContainer value, out ProtocolMsgType result)
        {
            return link.ReadWriteAttribute("pipesize", PipeSize, true, null, 2, AttributeDataType.DATA_TYPE_UINT16, out value, out result);
        }

        /// <summary>
        /// 06 00 80 size class instance attribute payload checksum, the IDs taken from the request.
        /// </summary>
        private static IEnumerable<byte> ReadReply(IList<byte> request, params byte[] payload)
        {
            var message = new List<byte> { 0x80, (byte) (3 + payload.Length), request[3], request[4], request[5] };
            message.AddRange(payload);
            var reply = new List<byte> { 0x06, 0x00 };
            reply.AddRange(message);
            reply.Add(clsStateMachines.CalculateChecksum(message.ToArray()));
            return reply;
        }

        private static IEnumerable<byte> Corrupt(IEnumerable<byte> reply)
        {
            var bytes = reply.ToList();
            bytes[bytes.Count - 1]++;
            return bytes;
        }
    }
}
