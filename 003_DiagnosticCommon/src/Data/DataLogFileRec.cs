/*
 * Defines fixed-layout records for marshalling. A data log record holds a header (six compressed
 * date bytes, a record type and a spare byte), twenty float values and forty spare bytes. A log
 * entry holds a sequence number and 128 bytes of data.
 */
using System;
using System.Runtime.InteropServices;

namespace Diagnostic.Common.Data
{
    [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DataLogFileRec
    {
        public DataLogRecHdr Hdr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public float[] DataValues;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public byte[] Spare;
    }

    [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DataLogRecHdr
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] CompressedDate;
        public DataLogRecType RecType;
        public byte Spare;
    }

    [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class LogEntryData
    {
        public uint CurSeqNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] LogData;
    }
}
