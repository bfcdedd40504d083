/*
 * Holds a diagnostic log entry for later use and lets code written against ISerialPort drive a
 * real serial port. SerialPortWrapper adds no state of its own: every interface member forwards to
 * the inherited SerialPort member of the same name.
 */
using System;
using System.IO.Ports;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;

namespace DiagnosticGui
{
    /// <summary>
    /// The constructor stores each argument unchanged, so a null exception or message stays null.
    /// </summary>
    public class SavedMessage
    {
        public DiagnosticLogEntryType MessageType;
        public string Function;
        public string Message;
        public Exception Ex;

        public SavedMessage(DiagnosticLogEntryType eMessageType, string sFunction, string sMessage, Exception eEx)
        {
            MessageType = eMessageType;
            Function = sFunction;
            Message = sMessage;
            Ex = eEx;
        }
    }
    /// <summary>
    /// Interface members are implemented explicitly, so they are reachable only through an
    /// ISerialPort reference; a SerialPortWrapper reference reaches the inherited SerialPort
    /// members directly.
    /// </summary>
    public class SerialPortWrapper : SerialPort, ISerialPort
    {
        bool ISerialPort.IsOpen
        {
            get { return IsOpen; }
        }

        int ISerialPort.BytesToRead
        {
            get { return BytesToRead; }
        }

        string ISerialPort.PortName
        {
            get { return PortName; }
            set { PortName = value; }
        }

        int ISerialPort.BaudRate
        {
            get { return BaudRate; }
            set { BaudRate = value; }
        }

        int ISerialPort.WriteTimeout
        {
            get { return WriteTimeout; }
            set { WriteTimeout = value; }
        }

        int ISerialPort.ReadTimeout
        {
            get { return ReadTimeout; }
            set { ReadTimeout = value; }
        }

        void ISerialPort.Open()
        {
            Open();
        }

        void ISerialPort.Close()
        {
            Close();
        }

        int ISerialPort.ReadByte()
        {
            return ReadByte();
        }

        /// <summary>
        /// SerialPort.Read can return fewer bytes than count, so callers must use the returned
        /// number.
        /// </summary>
        int ISerialPort.Read(byte[] buffer, int offset, int count)
        {
            return Read(buffer, offset, count);
        }

        void ISerialPort.Write(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count);
        }

        void ISerialPort.DiscardInBuffer()
        {
            // Drops received bytes not yet read, leaving BytesToRead at zero.
            DiscardInBuffer();
        }
    }
}
