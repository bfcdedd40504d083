using System;
using System.Linq;
using System.Text.RegularExpressions;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Util;
using Xunit;

namespace Diagnostic.Tests
{
    public class ExtensionsTests
    {
        [Theory]
        [InlineData(6.0, 3.0, "+", 9.0)]
        [InlineData(6.0, 3.0, "-", 3.0)]
        [InlineData(6.0, 3.0, "*", 18.0)]
        [InlineData(6.0, 3.0, "/", 2.0)]
        [InlineData(3.0, 3.0, "==", 1.0)]
        [InlineData(3.0, 4.0, "==", 0.0)]
        [InlineData(3.0, 3.0, "=", 1.0)]
        [InlineData(3.0, 4.0, "!=", 1.0)]
        public void ScriptOperatorsApplyToNumbers(double left, double right, string operation, double expected)
        {
            Assert.Equal(expected, left.DoOperation(right, operation));
        }

        [Fact]
        public void IntegerOperationsWrapAndTruncateAndUnknownOperatorsThrow()
        {
            Assert.Equal((byte)4, ((byte)250).DoOperation((byte)10, "+"));
            Assert.Equal(3, 7.DoOperation(2, "/"));
            Assert.Throws<InvalidOperationException>(() => 1.0.DoOperation(2.0, "%"));
            Assert.Throws<DivideByZeroException>(() => 1.DoOperation(0, "/"));
        }

        [Fact]
        public void SequencesRoundTripBetweenTextAndBytes()
        {
            byte[] bytes = "192.168.1.10".ToSequenceBytes();
            Assert.Equal(new byte[] { 192, 168, 1, 10 }, bytes);
            Assert.Equal("192.168.1.10", bytes.ToSequenceString("IpAddress"));
            Assert.Equal(new byte[] { 1, 2, 3 }, "1, 2,3".ToSequenceBytes());
            Assert.Throws<OverflowException>(() => "1.256".ToSequenceBytes());

            Assert.Equal("abc", new byte[] { 97, 98, 99, 0, 100 }.ToStringEx());
            Assert.Equal(new byte[] { 2, 3 }, new byte[] { 1, 2, 3, 4 }.SubArray(1, 2));
            Assert.Equal(new byte[] { 0x34, 0x12 }, ((ushort)0x1234).UShortToByteArrayForSAME70());
            Assert.Equal(new byte[] { 44 }, 300.IntToSingleByte_ByteArray());
        }

        [Fact]
        public void EnumHelpersFollowDeclarationOrderAndDisplayNames()
        {
            Assert.Equal(Mode.Simulation, Mode.Device.Next());
            Assert.Equal(Mode.Device, Mode.Simulation.Next());
            Assert.Equal("BACnet MS/TP", NetworkMode.BACNET_MS_TP.GetEnumDisplayName());
            Assert.Equal("Device, Simulation", Enum.GetValues(typeof(Mode)).Print());
        }

        [Fact]
        public void MatchesOverlappingEarlierMatchesAreContained()
        {
            var claimed = Regex.Matches("if(a==1){b=2}", @"if\(.*?\)\{.*?\}").Cast<Match>().ToList();
            var inside = Regex.Match("if(a==1){b=2}", "b=2");
            var outside = Regex.Match("if(a==1){b=2} c=3", "c=3");
            Assert.True(inside.Contains(claimed));
            Assert.False(outside.Contains(claimed));
            Assert.Equal(1f, 5f.Clamp(0f, 1f));
            Assert.Equal("N/A", "  ".ToDisplayValue());
        }
    }
}
