using System;
using System.Collections.Generic;
using System.IO;
using Diagnostic.Common;
using Diagnostic.Common.Logging;
using Xunit;

namespace Diagnostic.Tests
{
    public class CommonCoreTests
    {
        [Fact]
        public void SettingsSurviveAnIniRoundTrip()
        {
            string ini = Path.Combine(Path.GetTempPath(), "diag_" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                clsConfig.WriteINIValue("Connection", "BaudRate", "9600", ini);
                clsConfig.WriteINIValue("Spreadsheets", "SYSTEM_1000", @"C:\db\sys1000.xlsx", ini);
                clsConfig.WriteINIValue("Connection", "BaudRate", "115200", ini);

                // Section and key names match without case; a missing key gives the default.
                Assert.Equal("115200", clsConfig.ReadINIValue("connection", "baudrate", ini));
                Assert.Equal(@"C:\db\sys1000.xlsx", clsConfig.ReadINIValue("Spreadsheets", "SYSTEM_1000", ini));
                Assert.Equal("none", clsConfig.ReadINIValue("Connection", "Port", ini, "none"));

                // A null value removes the key.
                clsConfig.WriteINIValue("Connection", "BaudRate", null, ini);
                Assert.Equal("", clsConfig.ReadINIValue("Connection", "BaudRate", ini));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void AttributeFirmwareLimitsCompareVersionsPartByPart()
        {
            Assert.True(clsConfig.IsAttributeFirmwareVersionCompatible("1.1.10", "1.1.9", "", out _));
            Assert.False(clsConfig.IsAttributeFirmwareVersionCompatible("1.1.8", "1.1.9", "", out string below));
            Assert.Contains("Minimum", below);
            Assert.False(clsConfig.IsAttributeFirmwareVersionCompatible("2.0", "", "1.9.99", out string above));
            Assert.Contains("Maximum", above);
            // Limits are inclusive, and an unknown device version loads every attribute.
            Assert.True(clsConfig.IsAttributeFirmwareVersionCompatible("0.1.57", "0.1.57", "0.1.57", out _));
            Assert.True(clsConfig.IsAttributeFirmwareVersionCompatible("", "9.9.9", "", out _));
        }

        [Fact]
        public void LogPanelGetsEachLineOnceAndNotWhileFileOnly()
        {
            string shown = "shown " + Guid.NewGuid();
            string hidden = "hidden " + Guid.NewGuid();

            LogFile.LogWarning("Test", shown);
            bool previous = LogFile.ForceLogFileOnly;
            LogFile.ForceLogFileOnly = true;
            try
            {
                LogFile.LogInfo("Test", hidden);
            }
            finally
            {
                LogFile.ForceLogFileOnly = previous;
            }

            string all = string.Join("\n", LogFile.ReturnAndClearConsoleList());
            Assert.Contains("WARNING: Test: " + shown, all);
            Assert.DoesNotContain(hidden, all);
            Assert.DoesNotContain(shown, string.Join("\n", LogFile.ReturnAndClearConsoleList()));

            // Both entries are in the application log file.
            string log;
            using (var stream = new FileStream(clsConfig.GetApplicationLogFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                log = reader.ReadToEnd();
            Assert.Contains(shown, log);
            Assert.Contains(hidden, log);
            Assert.True(LogFile.LogFileCurrentLength() >= log.Length);
        }

        [Fact]
        public void DetectedPortIsFoundInTheExtendedPortList()
        {
            string port = clsConfig.ExtractComPortFromNameOrCaption("", "USB Serial Device (COM7)");
            Assert.Equal("COM7", port);

            var ports = new List<string> { "COM1: Communications Port (COM1)", "COM7: USB Serial Device (COM7)" };
            Assert.True(clsConfig.ExtractCompareCommunicationPort(port, ports, out string shortName, out string longName));
            Assert.Equal("COM7", shortName);
            Assert.Equal("COM7: USB Serial Device (COM7)", longName);
            Assert.False(clsConfig.ExtractCompareCommunicationPort("COM70", ports, out _, out _));
        }
    }
}
