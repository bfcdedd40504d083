using System;
using System.Collections.Generic;
using System.Linq;

using Diagnostic.Common.Communication;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.States;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// Reads and writes through clsCommunications over an in-test port whose replies are built
    /// from the request bytes, as the meter builds them.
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

        private static clsCommunications Open(MeterPort port)
        {
            var link = new clsCommunications(port, 255, null, null, null, null);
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

        /// <summary>
        /// A port whose meter answers each written request at once; ReadByte throws
        /// TimeoutException when nothing is left, as the real port does when ReadTimeout passes.
        /// </summary>
        private sealed class MeterPort : ISerialPort
        {
            private readonly Func<IList<byte>, IEnumerable<byte>> meter;
            private readonly Queue<byte> input = new Queue<byte>();

            public MeterPort(Func<IList<byte>, IEnumerable<byte>> meter)
            {
                this.meter = meter;
            }

            public List<byte[]> Requests { get; } = new List<byte[]>();

            public bool IsOpen { get; private set; }
            public int BytesToRead => input.Count;
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public int WriteTimeout { get; set; }
            public int ReadTimeout { get; set; }

            public void Open() => IsOpen = true;

            public void Close() => IsOpen = false;

            public int ReadByte()
            {
                if (input.Count == 0)
                    throw new TimeoutException();
                return input.Dequeue();
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                int read = 0;
                while (read < count && input.Count > 0)
                    buffer[offset + read++] = input.Dequeue();
                return read;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                var request = buffer.Skip(offset).Take(count).ToArray();
                Requests.Add(request);
                foreach (var item in meter(request))
                    input.Enqueue(item);
            }

            public void DiscardInBuffer() => input.Clear();
        }
    }
}
