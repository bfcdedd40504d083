namespace Diagnostic.Common.Communication.Port
{
    /// <summary>
    /// The serial link to a device: the real port (SerialPortWrapper) or the simulated meter.
    /// </summary>
    public interface ISerialPort
    {
        bool IsOpen { get; }

        int BytesToRead { get; }

        string PortName { get; set; }

        int BaudRate { get; set; }

        int WriteTimeout { get; set; }

        int ReadTimeout { get; set; }

        void Open();

        void Close();

        /// <summary>
        /// Throws TimeoutException once ReadTimeout passes with no byte.
        /// </summary>
        int ReadByte();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        void DiscardInBuffer();
    }
}
