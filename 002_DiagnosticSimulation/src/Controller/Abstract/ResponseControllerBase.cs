/*
 * Turns the simulation settings of a DataField into response payload bytes, and decodes received
 * bytes back into text, for derived response controllers. GetPayload asks CalculateValue for a
 * value, re-encodes it by data type with BitConverter and trims it with VerifyBuffer. That value
 * is the parsed default or, for SimulationType.R, a random offset from it capped by CapValue.
 * ValidateDataLength encodes a text value in a similar way to check that it fits the field.
 * GetPayloadValue reads typed values out of a received buffer. The random generator and the record
 * counter persist across calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Simulation.Constants;

using Stateless;

namespace Diagnostic.Simulation.Controller.Abstract
{
	public abstract class ResponseControllerBase
	{
		private readonly IResourceUtil resourceUtil;
		/// <summary>
		/// Seeded from the current millisecond, so the seed is between 0 and 999, and two instances
		/// made in the same millisecond produce the same sequence.
		/// </summary>
		private readonly Random random;

		private const string DataLogAttribute = "DataLogData";
		private const int MaxRecords = 1000;
		/// <summary>
		/// Counts down each time a DataLogData value is built and restarts at MaxRecords once it
		/// falls below 0, so the numbers used run 1000, 999, ... 0, then 1000 again.
		/// </summary>
		private int recordIndex = MaxRecords;

		protected ResponseControllerBase(IResourceUtil resourceUtil)
		{
			this.resourceUtil = resourceUtil;
			this.random = new Random(DateTime.Now.Millisecond);
		}

		/// <summary>
		/// Adds the reserved header bytes to the payload size and casts the sum to byte; for
		/// example, a 4-byte payload with the default 3 gives 7.
		/// </summary>
		protected byte CalculatePayloadLength(IEnumerable<byte> payload, int reserved = 3)
		{
			return (byte) (reserved + payload.Count());
		}

		/// <summary>
		/// Collects count bytes starting with the one after index offset (the test is i &gt;
		/// offset), so offset 2 and count 2 take indices 3 and 4. It then decodes them by data type
		/// in the machine's byte order. Too few bytes for the type makes numbers[0] or BitConverter
		/// throw, and unmapped types give an empty string.
		/// </summary>
		protected string GetPayloadValue(IEnumerable<byte> buffer, int offset, int count, DataField dataField)
		{
			var numbers = new List<Byte>();
			var value = string.Empty;

			var i = 0;
			foreach (var item in buffer)
			{
				if (i > offset && count > 0)
				{
					numbers.Add(item);
					count--;
				}
				i++;
			}

			switch (dataField.eDataType)
			{
				case AttributeDataType.DATA_TYPE_UINT8:
					value = numbers[0].ToString();
					break;
				case AttributeDataType.DATA_TYPE_UINT16:
					value = BitConverter.ToUInt16(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_UINT32:
					value = BitConverter.ToUInt32(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_UINT64:
					value = BitConverter.ToUInt64(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_INT8:
					value = ((sbyte) numbers[0]).ToString();
					break;
				case AttributeDataType.DATA_TYPE_INT16:
					value = BitConverter.ToInt16(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_INT32:
					value = BitConverter.ToInt32(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_INT64:
					value = BitConverter.ToInt64(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_F32:
					value = BitConverter.ToSingle(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_F64:
					value = BitConverter.ToDouble(numbers.ToArray(), 0).ToString();
					break;
				case AttributeDataType.DATA_TYPE_BYTEARRAY:
					value = dataField.ToSequenceString(numbers.ToArray());
					break;
				case AttributeDataType.DATA_TYPE_STRING:
					value = numbers.ToArray().ToStringEx();
					break;
				default:
					value = string.Empty;
					break;
			}

			return value;
		}

		/// <summary>
		/// Encodes value by data type, lets VerifyBuffer drop at most one trailing byte, and
		/// reports whether the result fits intDataLength. UINT8 and INT8 are widened to short, so
		/// 200 becomes 2 bytes and fits a 1-byte field only after the trim. A null payload compares
		/// as false, and text that fails to parse throws rather than returning false.
		/// </summary>
		protected bool ValidateDataLength(string value, DataField dataField)
		{
			byte[] payload;
			switch (dataField.eDataType)
			{
				case AttributeDataType.DATA_TYPE_UINT8:
					payload = BitConverter.GetBytes((short) byte.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_UINT16:
					payload = BitConverter.GetBytes(ushort.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_UINT32:
					payload = BitConverter.GetBytes(uint.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_UINT64:
					payload = BitConverter.GetBytes(ulong.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_INT8:
					payload = BitConverter.GetBytes((short) sbyte.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_INT16:
					payload = BitConverter.GetBytes(short.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_INT32:
					payload = BitConverter.GetBytes(int.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_INT64:
					payload = BitConverter.GetBytes(long.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_F32:
					payload = BitConverter.GetBytes(float.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_F64:
					payload = BitConverter.GetBytes(double.Parse(value, NumberStyles.Any));
					break;
				case AttributeDataType.DATA_TYPE_BYTEARRAY:
					payload = value.ToSequenceBytes();
					break;
				case AttributeDataType.DATA_TYPE_STRING:
					// The characters and the terminating 0, as GetParsedValue sends them.
					payload = Encoding.Latin1.GetBytes(value + "\0");
					break;
				case AttributeDataType.DATA_TYPE_TBD:
					payload = new byte[1];
					break;
				default:
					throw new ArgumentOutOfRangeException("eDataType", "Attribute Data Type not mapped in simulator!");
			}
			payload = VerifyBuffer(payload, dataField);
			return payload?.Length <= dataField.intDataLength;
		}

		/// <summary>
		/// Builds response bytes from the value that CalculateValue returns. Numeric values go
		/// through ToString and are parsed back into the field's type before BitConverter encodes
		/// them. String and byte-array values must arrive as a byte sequence. A value that will not
		/// parse into the type, such as a fractional default for an integer field, throws.
		/// </summary>
		protected byte[] GetPayload(DataField dataField)
		{
			byte[] payload;
			object value = CalculateValue(dataField);
			switch (dataField.eDataType)
			{
				case AttributeDataType.DATA_TYPE_UINT8:
					// Widened to short, giving 2 bytes that VerifyBuffer cuts back to 1 when the
					// field is 1 byte long.
					payload = BitConverter.GetBytes((short) byte.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_UINT16:
					payload = BitConverter.GetBytes(ushort.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_UINT32:
					payload = BitConverter.GetBytes(uint.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_UINT64:
					payload = BitConverter.GetBytes(ulong.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_INT8:
					payload = BitConverter.GetBytes((short) sbyte.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_INT16:
					payload = BitConverter.GetBytes(short.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_INT32:
					payload = BitConverter.GetBytes(int.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_INT64:
					payload = BitConverter.GetBytes(long.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_F32:
					payload = BitConverter.GetBytes(float.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_F64:
					payload = BitConverter.GetBytes(double.Parse(value.ToString()));
					break;
				case AttributeDataType.DATA_TYPE_BYTEARRAY:
				case AttributeDataType.DATA_TYPE_STRING:
					payload = (value as IEnumerable<byte>)?.ToArray();
					break;
				case AttributeDataType.DATA_TYPE_TBD:
					payload = new byte[1];
					break;
				default:
					throw new ArgumentOutOfRangeException("eDataType", "Attribute Data Type not mapped in simulator!");
			}
			payload = VerifyBuffer(payload, dataField);
			return payload;
		}

		/// <summary>
		/// Removes only one byte: a 4-byte value for a 2-byte field comes back as 3 bytes, while a
		/// buffer that already fits is copied unchanged.
		/// </summary>
		private byte[] VerifyBuffer(IEnumerable<byte> buffer, DataField dataField)
		{
			if (dataField.intDataLength < buffer.Count())
				return RemoveZeros(buffer);
			return buffer.ToArray();
		}

		/// <summary>
		/// Drops the last element whatever its value and keeps the rest in order, so an input of
		/// one byte or none gives an empty array. For the 2 bytes of a char this keeps the first,
		/// which is the low byte on a little-endian machine.
		/// </summary>
		private byte[] RemoveZeros(IEnumerable<byte> input)
		{
			var result = new List<byte>();

			var i = 0;
			var count = input.Count();
			foreach (var item in input)
			{
				if (i < count - 1)
					result.Add(item);
				i++;
			}

			return result.ToArray();
		}

		/// <summary>
		/// Picks the raw value by simulation type: NONE and F both use the parsed default, R
		/// randomises around it, and any other type yields a bare object.
		/// </summary>
		private object CalculateValue(DataField dataField)
		{
			object value = null;
			switch (dataField.simType)
			{
				case SimulationType.NONE:
					value = GetParsedValue(dataField.simDefault, dataField.eDataType, dataField.intDataLength);
					break;
				case SimulationType.R:
					// The unboxing cast needs GetParsedValue to have returned a double, so R works
					// only for numeric types whose default parses. The range is always parsed as a
					// number through the INT64 path.
					var defaultValue = (double) GetParsedValue(dataField.simDefault, dataField.eDataType, dataField.intDataLength);
					var range = (double) GetParsedValue(dataField.simRange, AttributeDataType.DATA_TYPE_INT64, dataField.intDataLength);
					// Even defaults move up by up to range; odd and fractional defaults move down,
					// and a negative result is mirrored to positive. Default 10 with range 5 gives
					// 10 to 15. Default 11 with range 20 and a draw of 0.8 gives 11 - 16 = -5,
					// which is stored as 5.
					if (defaultValue%2 == 0)
						value = defaultValue + random.NextDouble()*range;
					else
					{
						var temp = defaultValue - random.NextDouble()*range;
						if (temp < 0)
							temp *= -1;
						value = temp;
					}
					value = CapValue(value, dataField.eDataType);
					break;
				case SimulationType.F:
					value = GetParsedValue(dataField.simDefault, dataField.eDataType, dataField.intDataLength);
					break;
				default:
					value = new object();
					break;
			}

			// For the DataLogData attribute, the leading bytes of a byte-list value are
			// overwritten in place with the bytes resourceUtil makes from recordIndex, so
			// successive payloads carry a falling record number. The list must be at least as long
			// as those bytes.
			if (string.Equals(DataLogAttribute, dataField.strNameOriginal, StringComparison.InvariantCultureIgnoreCase))
			{
				var temp = value as IList<byte>;
				if (temp != null)
				{
					if (recordIndex < 0) recordIndex = MaxRecords;

					var indexBytes = resourceUtil.ConvertToArray(recordIndex);
					for (var i = 0; i < indexBytes.Length; i++)
						temp[i] = indexBytes[i];

					value = temp;
					recordIndex--;
				}
			}

			return value;
		}

		/// <summary>
		/// Expects a boxed double, since a boxed value of any other type makes the cast throw. It
		/// clamps the value to the target type's range and converts it; Convert rounds halves to
		/// the even integer, so 2.5 becomes 2 for UINT8. Byte-array, string, TBD and unlisted types
		/// pass through unchanged.
		/// </summary>
		protected object CapValue(object simValue, AttributeDataType dataType)
		{
			switch (dataType)
			{
				case AttributeDataType.DATA_TYPE_UINT8:
					if ((double) simValue > byte.MaxValue)
						simValue = byte.MaxValue;
					else if ((double) simValue < byte.MinValue)
						simValue = byte.MinValue;
					simValue = Convert.ToByte(simValue);
					break;
				case AttributeDataType.DATA_TYPE_UINT16:
					if ((double) simValue > ushort.MaxValue)
						simValue = ushort.MaxValue;
					else if ((double) simValue < ushort.MinValue)
						simValue = ushort.MinValue;
					simValue = Convert.ToUInt16(simValue);
					break;
				case AttributeDataType.DATA_TYPE_UINT32:
					if ((double) simValue > uint.MaxValue)
						simValue = uint.MaxValue;
					else if ((double) simValue < uint.MinValue)
						simValue = uint.MinValue;
					simValue = Convert.ToUInt32(simValue);
					break;
				case AttributeDataType.DATA_TYPE_UINT64:
					if ((double) simValue > ulong.MaxValue)
						simValue = ulong.MaxValue;
					else if ((double) simValue < ulong.MinValue)
						simValue = ulong.MinValue;
					simValue = Convert.ToUInt64(simValue);
					break;
				case AttributeDataType.DATA_TYPE_INT8:
					if ((double) simValue > sbyte.MaxValue)
						simValue = sbyte.MaxValue;
					else if ((double) simValue < sbyte.MinValue)
						simValue = sbyte.MinValue;
					simValue = Convert.ToSByte(simValue);
					break;
				case AttributeDataType.DATA_TYPE_INT16:
					if ((double) simValue > short.MaxValue)
						simValue = short.MaxValue;
					else if ((double) simValue < short.MinValue)
						simValue = short.MinValue;
					simValue = Convert.ToInt16(simValue);
					break;
				case AttributeDataType.DATA_TYPE_INT32:
					if ((double) simValue > int.MaxValue)
						simValue = int.MaxValue;
					else if ((double) simValue < int.MinValue)
						simValue = int.MinValue;
					simValue = Convert.ToInt32(simValue);
					break;
				case AttributeDataType.DATA_TYPE_INT64:
					if ((double) simValue > long.MaxValue)
						simValue = long.MaxValue;
					else if ((double) simValue < long.MinValue)
						simValue = long.MinValue;
					simValue = Convert.ToInt64(simValue);
					break;
				case AttributeDataType.DATA_TYPE_F32:
					if ((double) simValue > float.MaxValue)
						simValue = float.MaxValue;
					else if ((double) simValue < float.MinValue)
						simValue = float.MinValue;
					simValue = Convert.ToSingle(simValue);
					break;
				case AttributeDataType.DATA_TYPE_F64:
					if ((double) simValue > double.MaxValue)
						simValue = double.MaxValue;
					else if ((double) simValue < double.MinValue)
						simValue = double.MinValue;
					simValue = Convert.ToDouble(simValue);
					break;
				case AttributeDataType.DATA_TYPE_BYTEARRAY:
				case AttributeDataType.DATA_TYPE_STRING:
				case AttributeDataType.DATA_TYPE_TBD:
					break;
			}
			return simValue;
		}

		/// <summary>
		/// Strings become one byte per character, up to dataSize characters, plus a terminating 0,
		/// so "ABC" with dataSize 2 gives three bytes that VerifyBuffer later trims to two. Byte
		/// arrays come from ToSequenceBytes. Anything else is read as a double in the current
		/// culture, where null or empty counts as 0 and text that won't parse gives a bare object.
		/// </summary>
		private object GetParsedValue(string value, AttributeDataType dataType, int dataSize)
		{
			double result;
			if (dataType == AttributeDataType.DATA_TYPE_BYTEARRAY || dataType == AttributeDataType.DATA_TYPE_STRING)
			{
				var bytes = new List<byte>();

				var count = 0;
				if (dataType == AttributeDataType.DATA_TYPE_STRING)
				{
					foreach (char chr in value)
					{
						bytes.AddRange(RemoveZeros(BitConverter.GetBytes(chr)));
						count++;
						if (count == dataSize)
							break;
					}
					bytes.Add(0);
				}

				if (dataType == AttributeDataType.DATA_TYPE_BYTEARRAY)
					bytes.AddRange(value.ToSequenceBytes());
				return bytes;
			}
			if (string.IsNullOrEmpty(value))
				value = "0";
			if (!double.TryParse(value, out result))
				return new object();
			return result;
		}
	}
}
