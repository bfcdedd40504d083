using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Diagnostic.Common.Util
{
    /// <summary>
    /// Small conversions shared by the scripts, the simulator and the views.
    /// </summary>
    public static partial class Extensions
    {
        #region Numbers

        /// <summary>
        /// Applies a script operator to two numbers of the same type. "+", "-", "*" and "/" give
        /// the arithmetic result (integer types wrap and divide as integers, so a byte 250 + 10
        /// gives 4). "==" (or a single "=") and "!=" give 1 when the test holds and 0 when it does
        /// not. Any other operator throws InvalidOperationException.
        /// </summary>
        public static T DoOperation<T>(this T left, T right, string operation) where T : INumber<T>
        {
            switch (operation)
            {
                case "+":  return unchecked(left + right);
                case "-":  return unchecked(left - right);
                case "*":  return unchecked(left * right);
                case "/":  return left / right;
                case "=":
                case "==": return left == right ? T.One : T.Zero;
                case "!=": return left != right ? T.One : T.Zero;
                default:   throw new InvalidOperationException($"Operator '{operation}' is not supported");
            }
        }

        /// <summary>
        /// The value limited to min..max.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        #endregion

        #region Bytes

        /// <summary>
        /// The low byte of the value as a one-byte array, for u8 payloads; 300 gives { 44 }.
        /// </summary>
        public static byte[] IntToSingleByte_ByteArray(this int value)
        {
            return new[] { unchecked((byte)value) };
        }

        /// <summary>
        /// Two bytes, low byte first, the order the SAME70 processor reads a u16 in.
        /// </summary>
        public static byte[] UShortToByteArrayForSAME70(this ushort value)
        {
            byte[] bytes = new byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
            return bytes;
        }

        public static List<byte> ByteArrayToListBytes(this byte[] bytes)
        {
            return new List<byte>(bytes);
        }

        /// <summary>
        /// A copy of length elements starting at index; throws when the range runs past the end.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(array, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// The bytes of an ASCII string up to the first 0 byte; each byte becomes the character
        /// with the same code.
        /// </summary>
        public static string ToStringEx(this byte[] bytes)
        {
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.Latin1.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        /// <summary>
        /// A byte sequence as decimal values separated by dots, for example an address
        /// "192.168.1.10". The format is the same for every attribute.
        /// </summary>
        public static string ToSequenceString(this byte[] bytes, string attributeName)
        {
            return string.Join(".", bytes);
        }

        /// <summary>
        /// The reverse of ToSequenceString: decimal values separated by dots, commas or spaces.
        /// A value that is not a byte throws FormatException or OverflowException.
        /// </summary>
        public static byte[] ToSequenceBytes(this string sequence)
        {
            return sequence.Split(new[] { '.', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                           .Select(byte.Parse)
                           .ToArray();
        }

        #endregion

        #region Text

        /// <summary>
        /// The items separated by ", ", for example the members of an enum from Enum.GetValues.
        /// </summary>
        public static string Print(this IEnumerable values)
        {
            return string.Join(", ", values.Cast<object>());
        }

        /// <summary>
        /// The text trimmed for a printed document; missing or blank text shows as "N/A".
        /// </summary>
        public static string ToDisplayValue(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "N/A" : value.Trim();
        }

        /// <summary>
        /// The Name of the member's Display attribute, or the member name when it has none.
        /// </summary>
        public static string GetEnumDisplayName(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
        }

        #endregion

        #region Enums and matches

        /// <summary>
        /// The member declared after this one; the last member wraps to the first.
        /// </summary>
        public static T Next<T>(this T value) where T : struct, Enum
        {
            T[] values = Enum.GetValues<T>();
            int index = Array.IndexOf(values, value) + 1;
            return values[index % values.Length];
        }

        /// <summary>
        /// True when the match overlaps any of the matches, so text already claimed by an earlier
        /// pass is not taken again.
        /// </summary>
        public static bool Contains(this Match match, IEnumerable<Match> matches)
        {
            return matches.Any(x => match.Index < x.Index + x.Length && x.Index < match.Index + match.Length);
        }

        #endregion
    }
}
