using System;
using System.Collections.Generic;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Xunit;

namespace Diagnostic.Tests
{
    public class DataContainerTests
    {
        private static clsDataContainer Container(AttributeDataType type, params byte[] bytes)
        {
            return new clsDataContainer(new List<byte>(bytes), type);
        }

        [Theory]
        [InlineData(AttributeDataType.DATA_TYPE_UINT8, new byte[] { 0xC8 }, "200")]
        [InlineData(AttributeDataType.DATA_TYPE_INT8, new byte[] { 0xFE }, "-2")]
        [InlineData(AttributeDataType.DATA_TYPE_UINT16, new byte[] { 0x02, 0x01 }, "258")]
        [InlineData(AttributeDataType.DATA_TYPE_INT16, new byte[] { 0xFE, 0xFF }, "-2")]
        [InlineData(AttributeDataType.DATA_TYPE_UINT32, new byte[] { 0x78, 0x56, 0x34, 0x12 }, "305419896")]
        [InlineData(AttributeDataType.DATA_TYPE_INT64, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, "-1")]
        [InlineData(AttributeDataType.DATA_TYPE_F32, new byte[] { 0x00, 0x00, 0xC0, 0x3F }, "1.5")]
        [InlineData(AttributeDataType.DATA_TYPE_F64, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0xC0 }, "-2.5")]
        public void NumbersAreDecodedLittleEndian(AttributeDataType type, byte[] bytes, string expected)
        {
            Assert.Equal(expected, Container(type, bytes).PrintString(true));
        }

        [Fact]
        public void TypedReadsConvertTheValueLikeACast()
        {
            var value = Container(AttributeDataType.DATA_TYPE_UINT16, 0x2C, 0x01); // 300
            Assert.Equal(300u, value.Uint32type);
            Assert.Equal(44, value.Uint8type);
            Assert.Equal(300f, value.GetFloat());
            Assert.Equal((ushort)300, value.GetValue());
            Assert.Null(value.Stringtype);

            Assert.Equal(1.5f, Container(AttributeDataType.DATA_TYPE_F64, 0, 0, 0, 0, 0, 0, 0xF8, 0x3F).F32type);
        }

        [Fact]
        public void TooFewBytesForTheTypeThrow()
        {
            Assert.Throws<ArgumentException>(() => Container(AttributeDataType.DATA_TYPE_UINT32, 1, 2, 3));
            Assert.Throws<ArgumentException>(() => Container(AttributeDataType.DATA_TYPE_UINT8));
        }

        [Fact]
        public void StringsAndByteArraysPrintAsTextHexOrCsv()
        {
            var text = Container(AttributeDataType.DATA_TYPE_STRING, (byte)'T', (byte)'a', (byte)'g', 0, (byte)'x');
            Assert.Equal("Tag", text.Stringtype);
            Assert.Equal("Tag", text.PrintString(true));
            Assert.Equal(0f, text.GetFloat());
            Assert.Equal(12.5f, Container(AttributeDataType.DATA_TYPE_STRING, (byte)'1', (byte)'2', (byte)'.', (byte)'5').GetFloat());

            var array = Container(AttributeDataType.DATA_TYPE_BYTEARRAY, 0x0A, 0x1B, 0xFF);
            Assert.Equal("0A 1B FF", array.PrintString(true));
            Assert.Equal("10,27,255", array.PrintString(false));
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, array.Bytearray);

            Assert.Equal("1.1.9", Container(AttributeDataType.DATA_TYPE_BYTEARRAY, 1, 1, 9).FirmwareVersionString());
        }

        [Fact]
        public void NumbersCompareByValueOtherTypesByBytes()
        {
            Assert.Equal(Container(AttributeDataType.DATA_TYPE_UINT8, 5), Container(AttributeDataType.DATA_TYPE_INT32, 5, 0, 0, 0));
            Assert.NotEqual(Container(AttributeDataType.DATA_TYPE_UINT8, 5), Container(AttributeDataType.DATA_TYPE_UINT8, 6));
            Assert.Equal(Container(AttributeDataType.DATA_TYPE_BYTEARRAY, 1, 2), Container(AttributeDataType.DATA_TYPE_BYTEARRAY, 1, 2));
            Assert.NotEqual(Container(AttributeDataType.DATA_TYPE_BYTEARRAY, 1, 2), Container(AttributeDataType.DATA_TYPE_STRING, 1, 2));
        }

        [Fact]
        public void IdListsWithTheSameIdsAreEqual()
        {
            var ids = new HashSet<clsIDList> { new clsIDList(204, 1, 203) };
            Assert.Contains(new clsIDList(204, 1, 203), ids);
            Assert.DoesNotContain(new clsIDList(204, 2, 203), ids);
            Assert.Equal("204.1.203", new clsIDList(204, 1, 203).ToString());
        }
    }
}
