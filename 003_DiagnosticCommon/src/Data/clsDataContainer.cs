using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Util;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// One attribute value as read from the device: the payload bytes and the attribute's data
    /// type. Numbers are little-endian on the wire, the order the meter's processor and the
    /// simulator use, so a UINT16 of 0x0102 arrives as 02 01. Strings are ASCII and end at the
    /// first 0 byte.
    /// </summary>
    public class clsDataContainer
    {
        public AttributeDataType DataType { get; }

        /// <summary>
        /// The payload bytes as received, whatever the data type.
        /// </summary>
        public byte[] Bytearray { get; }

        /// <summary>
        /// Set only for DATA_TYPE_STRING; null for every other type.
        /// </summary>
        public string Stringtype { get; }

        /// <summary>
        /// The typed properties convert the decoded value to the asked type, truncating as a cast
        /// does, so a UINT16 attribute of 300 reads 44 through Uint8type. Byte arrays and strings
        /// read 0.
        /// </summary>
        public byte Uint8type => Number<byte>();
        public ushort Uint16type => Number<ushort>();
        public uint Uint32type => Number<uint>();
        public ulong Uint64type => Number<ulong>();
        public sbyte Int8type => Number<sbyte>();
        public short Int16type => Number<short>();
        public int Int32type => Number<int>();
        public long Int64type => Number<long>();
        public float F32type => Number<float>();
        public double F64type => Number<double>();

        /// <summary>
        /// Decoded value: byte, ushort, uint, ulong, sbyte, short, int, long, float or double for
        /// the numeric types, string for STRING and byte[] for BYTEARRAY and TBD.
        /// </summary>
        private readonly object value;

        /// <summary>
        /// A numeric type needs at least its own size in bytes and throws ArgumentException with
        /// fewer; extra bytes after the value are kept in Bytearray only.
        /// </summary>
        public clsDataContainer(List<byte> data, AttributeDataType dataType)
        {
            DataType = dataType;
            Bytearray = data?.ToArray() ?? new byte[0];

            ReadOnlySpan<byte> bytes = Bytearray;
            int size = SizeOf(dataType);
            if (bytes.Length < size)
            {
                throw new ArgumentException($"{dataType} needs {size} byte(s), received {bytes.Length}", nameof(data));
            }

            switch (dataType)
            {
                case AttributeDataType.DATA_TYPE_UINT8:  value = bytes[0]; break;
                case AttributeDataType.DATA_TYPE_UINT16: value = BinaryPrimitives.ReadUInt16LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_UINT32: value = BinaryPrimitives.ReadUInt32LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_UINT64: value = BinaryPrimitives.ReadUInt64LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_INT8:   value = (sbyte)bytes[0]; break;
                case AttributeDataType.DATA_TYPE_INT16:  value = BinaryPrimitives.ReadInt16LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_INT32:  value = BinaryPrimitives.ReadInt32LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_INT64:  value = BinaryPrimitives.ReadInt64LittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_F32:    value = BinaryPrimitives.ReadSingleLittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_F64:    value = BinaryPrimitives.ReadDoubleLittleEndian(bytes); break;
                case AttributeDataType.DATA_TYPE_STRING:
                    Stringtype = Bytearray.ToStringEx();
                    value = Stringtype;
                    break;
                default:
                    value = Bytearray;
                    break;
            }
        }

        private bool IsNumeric => SizeOf(DataType) > 0;

        public object GetValue()
        {
            return value;
        }

        /// <summary>
        /// The value as a float. A string that parses as a number gives that number; any other
        /// string, and a byte array, gives 0.
        /// </summary>
        public float GetFloat()
        {
            if (DataType == AttributeDataType.DATA_TYPE_STRING)
            {
                return float.TryParse(Stringtype, out float parsed) ? parsed : 0f;
            }
            return F32type;
        }

        /// <summary>
        /// Numbers print as their value, strings as their text. A byte array prints as two hex
        /// digits per byte, space separated ("0A 1B FF"), when useHex is true, and as decimal
        /// values separated by commas ("10,27,255") when it is false, so a waveform can be written
        /// as CSV columns.
        /// </summary>
        public string PrintString(bool useHex = false)
        {
            switch (value)
            {
                case string text:
                    return text;
                case byte[] array:
                    return useHex
                        ? string.Join(" ", array.Select(x => x.ToString("X2")))
                        : string.Join(",", array);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// The version bytes as "major.minor.build" in received order, for example 01 01 09 gives
        /// "1.1.9", the form the firmware compatibility checks compare.
        /// </summary>
        public string FirmwareVersionString()
        {
            return string.Join(".", Bytearray);
        }

        /// <summary>
        /// Two numbers are equal when their values are, whatever their types (UINT8 5 equals
        /// INT32 5). Otherwise the types and the bytes must both match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not clsDataContainer other)
            {
                return false;
            }
            if (IsNumeric && other.IsNumeric)
            {
                return Number<double>() == other.Number<double>();
            }
            return DataType == other.DataType && Bytearray.SequenceEqual(other.Bytearray);
        }

        public override int GetHashCode()
        {
            if (IsNumeric)
            {
                return Number<double>().GetHashCode();
            }
            var hash = new HashCode();
            hash.Add(DataType);
            foreach (byte item in Bytearray)
            {
                hash.Add(item);
            }
            return hash.ToHashCode();
        }

        public override string ToString()
        {
            return PrintString();
        }

        private T Number<T>() where T : INumberBase<T>
        {
            switch (value)
            {
                case byte x:   return T.CreateTruncating(x);
                case ushort x: return T.CreateTruncating(x);
                case uint x:   return T.CreateTruncating(x);
                case ulong x:  return T.CreateTruncating(x);
                case sbyte x:  return T.CreateTruncating(x);
                case short x:  return T.CreateTruncating(x);
                case int x:    return T.CreateTruncating(x);
                case long x:   return T.CreateTruncating(x);
                case float x:  return T.CreateTruncating(x);
                case double x: return T.CreateTruncating(x);
                default:       return T.Zero;
            }
        }

        /// <summary>
        /// Size in bytes of a numeric type; 0 for the others.
        /// </summary>
        private static int SizeOf(AttributeDataType dataType)
        {
            switch (dataType)
            {
                case AttributeDataType.DATA_TYPE_UINT8:
                case AttributeDataType.DATA_TYPE_INT8:
                    return 1;
                case AttributeDataType.DATA_TYPE_UINT16:
                case AttributeDataType.DATA_TYPE_INT16:
                    return 2;
                case AttributeDataType.DATA_TYPE_UINT32:
                case AttributeDataType.DATA_TYPE_INT32:
                case AttributeDataType.DATA_TYPE_F32:
                    return 4;
                case AttributeDataType.DATA_TYPE_UINT64:
                case AttributeDataType.DATA_TYPE_INT64:
                case AttributeDataType.DATA_TYPE_F64:
                    return 8;
                default:
                    return 0;
            }
        }
    }
}
