using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.States;
using Diagnostic.Common.Util;
using Diagnostic.Simulation.Constants;
using Diagnostic.Simulation.Controller;
using Diagnostic.Simulation.Device;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The simulated meter (Simulation mode) answering requests built with the program's Encode,
    /// its replies parsed by the program's receive and streaming state machines.
    /// </summary>
    public class SimulatorTests
    {
        private const byte MacId = 10;
        private const byte ReadFlag = (byte) ProtocolReadWriteFlag.READ_FLAG;
        private const byte WriteFlag = (byte) ProtocolReadWriteFlag.WRITE_FLAG;

        private readonly clsCSVDatabase database;
        private readonly MeterSimulator meter;

        public SimulatorTests()
        {
            database = TestDatabase.Create();
            TestDatabase.Add(database, "FlowRate", 204, 10, AttributeDataType.DATA_TYPE_F32, 4, "12.5");
            TestDatabase.Add(database, "PipeSize", 204, 11, AttributeDataType.DATA_TYPE_UINT16, 2, "300");
            TestDatabase.Add(database, "StreamingFrequency", 100, 1, AttributeDataType.DATA_TYPE_UINT16, 2, "0");
            TestDatabase.Add(database, "StreamingDuration", 100, 2, AttributeDataType.DATA_TYPE_UINT16, 2, "0");
            TestDatabase.Add(database, "StreamingVariableCount", 100, 3, AttributeDataType.DATA_TYPE_UINT8, 1, "0");
            TestDatabase.Add(database, "StreamingVariable1", 100, 4, AttributeDataType.DATA_TYPE_BYTEARRAY, 3, "");
            TestDatabase.Add(database, "StartStreaming", 100, 10, AttributeDataType.DATA_TYPE_UINT8, 1, "0");

            meter = new MeterSimulator(() => database, new ResponseController(new ResourceUtil()));
            meter.Execute(DeviceCommands.CONNECT);
        }

        [Fact]
        public void ReadAnswersTheSimulationDefault()
        {
            var reply = Request(ReadFlag, "flowrate");

            Assert.Equal(ProtocolMsgState.COMPLETE, reply.currentState);
            Assert.Equal(ProtocolMsgType.READ, reply.messageType);
            Assert.Equal(12.5f, BitConverter.ToSingle(Payload(reply), 0));
        }

        [Fact]
        public void WrittenValueIsReadBack()
        {
            var write = Request(WriteFlag, "pipesize", BitConverter.GetBytes((ushort) 450));
            var read = Request(ReadFlag, "pipesize");

            Assert.Equal(ProtocolMsgType.WRITE_ACK, write.messageType);
            Assert.Equal(450, BitConverter.ToUInt16(Payload(read), 0));
        }

        [Fact]
        public void StringWriteIsAcknowledged()
        {
            TestDatabase.Add(database, "UserTag", 204, 12, AttributeDataType.DATA_TYPE_STRING, 8, "tag");

            // The text and its terminating 0, as the data service sends a string.
            var write = Request(WriteFlag, "usertag", Encoding.ASCII.GetBytes("FT-101\0"));

            Assert.Equal(ProtocolMsgType.WRITE_ACK, write.messageType);
            Assert.Equal("FT-101", Payload(Request(ReadFlag, "usertag")).ToStringEx());
        }

        [Fact]
        public void UnknownAttributeAndBadChecksumAreRejected()
        {
            meter.Process(clsStateMachines.Encode(MacId, ReadFlag, new clsIDList(204, 1, 99)));
            var unknown = Receive(true);
            var corrupted = clsStateMachines.Encode(MacId, WriteFlag, database.dbMain["pipesize"].cIDList, BitConverter.GetBytes((ushort) 7).ToList());
            corrupted[corrupted.Count - 1]++;
            meter.Process(corrupted);
            var badChecksum = Receive(false);

            Assert.Equal(ProtocolMsgType.NACK, unknown.messageType);
            Assert.Equal(ProtocolMsgType.NACK, badChecksum.messageType);
            Assert.Equal(States.ERROR, meter.State);
            Assert.Equal(300, BitConverter.ToUInt16(Payload(Request(ReadFlag, "pipesize")), 0));
        }

        [Fact]
        public void StreamingSendsMessagesUntilStopped()
        {
            var flowRate = database.dbMain["flowrate"].cIDList;
            Request(WriteFlag, "streamingfrequency", BitConverter.GetBytes((ushort) 50));
            Request(WriteFlag, "streamingduration", BitConverter.GetBytes((ushort) 10));
            Request(WriteFlag, "streamingvariablecount", new byte[] {1});
            Request(WriteFlag, "streamingvariable1", new[] {flowRate.ClassID, flowRate.InstanceID, flowRate.AttributeID});
            var start = Request(WriteFlag, "startstreaming", new byte[] {1});

            // One message: MAC ID, read flag, size, class/instance/attribute, 4 value bytes, checksum.
            var watch = Stopwatch.StartNew();
            while (meter.Buffer.Count < 11 && watch.ElapsedMilliseconds < 2000)
                Thread.Sleep(10);
            var message = new clsStateMachines.clsStreamingDataStateMachine(MacId);
            lock (meter.Buffer)
            {
                foreach (var item in meter.Buffer.Take(11))
                    message.ProcessByteStateMachine_ReturnMoreBytesRequired(item);
            }
            // Stopped: after the messages already sent are dropped, no more come.
            meter.Process(clsStateMachines.Encode(MacId, WriteFlag, database.dbMain["startstreaming"].cIDList, new List<byte> {0}));
            lock (meter.Buffer)
                meter.Buffer.Clear();
            Thread.Sleep(100);

            Assert.Equal(ProtocolMsgType.WRITE_ACK, start.messageType);
            Assert.Equal(StreamingMsgState.COMPLETE, message.CurrentState);
            Assert.Equal(12.5f, BitConverter.ToSingle(message.lsDataOnly.ToArray(), 0));
            Assert.Empty(meter.Buffer);
        }

        private clsStateMachines.clsReceiveStateMachine Request(byte flag, string name, byte[] payload = null)
        {
            meter.Process(clsStateMachines.Encode(MacId, flag, database.dbMain[name].cIDList, payload?.ToList()));
            return Receive(flag == ReadFlag);
        }

        /// <summary>
        /// Feeds the meter's pending bytes to a receive state machine until the reply ends, and
        /// drops the rest.
        /// </summary>
        private clsStateMachines.clsReceiveStateMachine Receive(bool reading)
        {
            var reply = new clsStateMachines.clsReceiveStateMachine();
            lock (meter.Buffer)
            {
                foreach (var item in meter.Buffer)
                    if (!reply.ProcessByteStateMachine(item, reading))
                        break;
                meter.Buffer.Clear();
            }
            return reply;
        }

        /// <summary>
        /// The value bytes of a read reply: lsMessageOnly holds flag, size, class, instance and
        /// attribute before them.
        /// </summary>
        private static byte[] Payload(clsStateMachines.clsReceiveStateMachine reply)
        {
            return reply.lsMessageOnly.Skip(5).ToArray();
        }
    }
}
