using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Services.Abstract;

namespace Diagnostic.Tests
{
    /// <summary>
    /// A port whose meter answers each written request at once; ReadByte throws
    /// TimeoutException when nothing is left, as the real port does when ReadTimeout passes.
    /// </summary>
    internal sealed class MeterPort : ISerialPort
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

    internal sealed class AccessLevels : IAccessLevelService
    {
        public UserInterfaceAccessLevel CurrentAccess { get; set; }

        public bool ProcessAccessLevel(string stringAttributeNameCIA, ref string sSourceAccessLevels, ref string[] saOutputAccessLevels, string stringCallerFunction, out List<string> lsErrors)
        {
            throw new NotSupportedException();
        }

        public void ChangeAccessLevel(UserInterfaceAccessLevel accessLevel) => CurrentAccess = accessLevel;
    }
}
