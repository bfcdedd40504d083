using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Simulation.Communication.Port;
using DiagnosticGui;
using DiagnosticGui.Controller;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels.Details;
using Prism.Events;
using Prism.Unity;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The program's data service and communications over the simulated meter (Simulation mode),
    /// with an attribute database built in memory the way its loader fills it.
    /// </summary>
    internal sealed class SimulatedLink : ICommunicationService
    {
        public const string Serial = "SN-42";

        public readonly clsCSVDatabase Database;
        public readonly DataService DataService;

        public SimulatedLink()
        {
            Database = TestDatabase.Create();
            Add("SerialNumber", 1, 1, AttributeDataType.DATA_TYPE_STRING, 16, Serial, "csvFileHeader");
            Add("FlowRate", 204, 10, AttributeDataType.DATA_TYPE_F32, 4, "12.5");
            Add("PipeSize", 204, 11, AttributeDataType.DATA_TYPE_UINT16, 2, "300");
            Add("StreamingFrequency", 100, 1, AttributeDataType.DATA_TYPE_UINT16, 2, "0");
            Add("StreamingDuration", 100, 2, AttributeDataType.DATA_TYPE_UINT16, 2, "0");
            Add("StreamingVariableCount", 100, 3, AttributeDataType.DATA_TYPE_UINT8, 1, "0");
            Add("StreamingVariable1", 100, 4, AttributeDataType.DATA_TYPE_BYTEARRAY, 3, "");
            Add("StartStreaming", 100, 10, AttributeDataType.DATA_TYPE_UINT8, 1, "0");

            var accessLevelService = new AccessLevelService();
            DataService = new DataService(null, accessLevelService, null);
            typeof(DataService).GetProperty(nameof(DataService.Database)).SetValue(DataService, Database);

            var container = new UnityContainerExtension();
            container.RegisterSingleton(typeof(IResourceUtil), typeof(ResourceUtil));
            var communication = new clsCommunications(new SerialPortSimulation(DataService, container), 10, null, accessLevelService, DataService, new EventAggregator());
            communication.OpenPort("SIM", 115200);
            DataService.SetCurrentConnection(communication);
            Communication = communication;
        }

        public DataField Add(string name, byte classId, byte attributeId, AttributeDataType dataType, int length, string simDefault, params string[] tags)
        {
            return TestDatabase.Add(Database, name, classId, attributeId, dataType, length, simDefault, tags);
        }

        public static string TempFile(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "datalog-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        public static void WaitFor(Func<bool> done, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(50);
            Assert.True(done(), "timed out");
        }

        public bool IsBootLoaderActive => false;
        public string CommunicationInfo => "";
        public IDeviceCommunication Communication { get; set; }
        public Task<bool> Connect(CancellationToken token, bool isBootLoader = false) => throw new NotSupportedException();
        public Task<bool> Disconnect(CancellationToken token) => throw new NotSupportedException();
        public Task ConnectUsb(CancellationToken token, params object[] parameters) => throw new NotSupportedException();
        public Task ConnectSerial(CancellationToken token, params object[] parameters) => throw new NotSupportedException();
        public Task ConnectDetect(CancellationToken token, params object[] parameters) => throw new NotSupportedException();
        public Task ConnectSelect(CancellationToken token, params object[] parameters) => throw new NotSupportedException();
        public Task ConnectFirmware(CancellationToken token, params object[] parameters) => throw new NotSupportedException();
    }

    /// <summary>
    /// Recording (clsRecordFile), export and reload (RecordOperationsService) against the
    /// simulated meter.
    /// </summary>
    public class RecordingTests
    {
        internal const string TimeStamp = @"\d\d/\d\d/\d\d \d\d:\d\d:\d\d [AP]M";

        private readonly SimulatedLink link = new SimulatedLink();

        [Fact]
        public void RecordingWritesHeaderColumnRowAndTimeStampedRows()
        {
            var path = SimulatedLink.TempFile("log.csv");
            var active = false;
            var record = new clsRecordFile(path, 0.5f, 1, false, link.Communication, false, false, ref active, UserInterfaceAccessLevel.USER, link.DataService);
            record.SetListOfAttributes(new[] { "FlowRate", "PipeSize" });

            Assert.True(record.Start());
            SimulatedLink.WaitFor(record.CheckIfThreadIsDone, 20);

            var lines = File.ReadAllLines(path.Replace(".csv", "1.csv"));
            Assert.Equal(new[] { "SerialNumber, " + SimulatedLink.Serial, "GUI Record Interval,0.5", "GUI Record Duration,1", "Time,FlowRate,PipeSize" }, lines.Take(4));
            Assert.Equal(2, lines.Length - 4);
            Assert.All(lines.Skip(4), row => Assert.Matches("^" + TimeStamp + ",12.5,300$", row));

            // Stop ends a recording long before its duration.
            var stopped = new clsRecordFile(SimulatedLink.TempFile("stop.csv"), 0.5f, 60, false, link.Communication, false, false, ref active, UserInterfaceAccessLevel.USER, link.DataService);
            stopped.SetListOfAttributes(new[] { "FlowRate" });
            Assert.True(stopped.Start());
            stopped.Stop();
            SimulatedLink.WaitFor(stopped.CheckIfThreadIsDone, 10);
        }

        [Fact]
        public void ExportedValuesAreWrittenBackByReload()
        {
            var service = new RecordOperationsService(null, link.DataService, null, null);
            var file = SimulatedLink.TempFile("export.csv");

            link.Database.dbMain["streamingvariable1"].simDefault = "100,1,3";

            Assert.True(service.ReadAttributesFromDeviceAndWriteToExportFile(file, false, true, FileTypeEnum.LOG_EXPORT_BEFORE_INIT_FILE, true));
            var lines = File.ReadAllLines(file).ToList();
            Assert.Equal("SerialNumber, " + SimulatedLink.Serial, lines[0]);
            Assert.Equal(RecordOperationsService.ColumnRow, lines[1]);
            Assert.Contains("pipesize,300", lines);

            lines[lines.IndexOf("pipesize,300")] = "pipesize,450";
            lines.Add("nosuchattribute,1");
            File.WriteAllLines(file, lines);
            // The meter changes after the export, so the reload must write the value back.
            link.Database.dbMain["streamingvariable1"].simDefault = "0,0,0";

            var noColumnRow = SimulatedLink.TempFile("nocolumnrow.csv");
            File.WriteAllLines(noColumnRow, new[] { "pipesize,1" });

            Assert.False(service.WriteAttributesFromFile(file));
            Assert.False(service.WriteAttributesFromFile(noColumnRow));
            Assert.True(link.DataService.ReadAttribute("pipesize", out var value, out _));
            Assert.Equal("450", value.PrintString());
            Assert.True(link.DataService.ReadAttribute("streamingvariable1", out var bytes, out _));
            Assert.Equal(new byte[] { 100, 1, 3 }, bytes.Bytearray);
        }
    }

    /// <summary>
    /// The two-minute averages mode of clsRecordFile; a class of its own, so its two minutes run
    /// beside the other tests.
    /// </summary>
    public class RecordingAveragesTests
    {
        private const string TimeStamp = RecordingTests.TimeStamp;

        private readonly SimulatedLink link = new SimulatedLink();

        [Fact]
        public void AveragesModeWritesEachSampleAndTheTwoMinuteAverage()
        {
            // One sample per two-minute window: every sample closes a window (about two minutes).
            var path = SimulatedLink.TempFile("avg.csv");
            var active = false;
            var record = new clsRecordFile(path, 120f, 120, true, link.Communication, false, false, ref active, UserInterfaceAccessLevel.USER, link.DataService);
            record.SetListOfAttributes(new[] { "FlowRate", "PipeSize" });

            Assert.True(record.Start());
            SimulatedLink.WaitFor(record.CheckIfThreadIsDone, 150);

            var rows = File.ReadAllLines(path.Replace(".csv", "1.csv")).SkipWhile(x => x != "Time,FlowRate,PipeSize").Skip(1).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Matches("^" + TimeStamp + ",12.5,300$", rows[0]);
            Assert.Matches("^" + TimeStamp + ",12.5,300,2 min average,$", rows[1]);
        }
    }

    /// <summary>
    /// Streaming (clsStreaming): set-up writes, start, the meter's frames parsed into CSV rows.
    /// </summary>
    public class StreamingTests
    {
        private const string TimeStamp = RecordingTests.TimeStamp;

        private readonly SimulatedLink link = new SimulatedLink();

        [Fact]
        public void StreamedFramesBecomeCsvRows()
        {
            var file = SimulatedLink.TempFile("stream.csv");
            var streaming = new clsStreaming(10, 1, new[] { "FlowRate" }, file, false, link, link.DataService);

            Assert.True(streaming.StartStreaming());
            SimulatedLink.WaitFor(streaming.IsThreadComplete, 20);

            var lines = File.ReadAllLines(file);
            Assert.Contains("serialnumber, " + SimulatedLink.Serial, lines);
            Assert.Contains("fmoffset, Blank", lines);
            var rows = lines.SkipWhile(x => x != "Time,FlowRate").Skip(1).ToList();
            Assert.Equal(10, rows.Count);
            Assert.All(rows, row => Assert.Matches("^" + TimeStamp + ",12.5$", row));
        }
    }

    /// <summary>
    /// The device data log record (LogEntryData holding a DataLogFileRec) decoded into CSV rows.
    /// </summary>
    public class DataLogRecordTests
    {
        private static byte[] Entry(uint sequence, DataLogRecType type, float firstValue)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(sequence));
            bytes.AddRange(new byte[] { 26, 12, 13, 16, 30, 5, (byte) type, 0 });
            for (var i = 0; i < 20; i++)
                bytes.AddRange(BitConverter.GetBytes(firstValue + i));
            bytes.AddRange(new byte[40]);
            return bytes.ToArray();
        }

        private static IEnumerable<string> Rows(byte[] bytes)
        {
            var resourceUtil = new ResourceUtil();
            var entry = resourceUtil.ConvertFromArray<LogEntryData>(bytes);
            return DataLogTransferController.EntryRows(entry, resourceUtil.ConvertFromArray<DataLogFileRec>(entry.LogData));
        }

        [Fact]
        public void DataRecordGivesOneRowPerSample()
        {
            var rows = Rows(Entry(1000, DataLogRecType.DATA_LOG_REC_DATA, 1f)).ToList();

            Assert.Equal("Sequence,Date,Type,Sample,DATA_LOG_FLOW,DATA_LOG_TEMP_SUPPLY,DATA_LOG_TEMP_RETURN,DATA_LOG_ENERGY,DATA_LOG_AUX_IN", DataLogTransferController.ColumnRow());
            Assert.Equal(4, rows.Count);
            Assert.Equal("1000,2026-12-13 16:30:05,DATA_LOG_REC_DATA,1,1,2,3,4,5", rows[0]);
            Assert.Equal("1000,2026-12-13 16:30:05,DATA_LOG_REC_DATA,4,16,17,18,19,20", rows[3]);
        }

        [Fact]
        public void DateChangeAndEmptyRecords()
        {
            Assert.Equal(new[] { "7,2026-12-13 16:30:05,DATA_LOG_REC_DATE_TIME_CHG," }, Rows(Entry(7, DataLogRecType.DATA_LOG_REC_DATE_TIME_CHG, 0f)));
            Assert.Empty(Rows(Entry(8, DataLogRecType.DATA_LOG_REC_NONE, 0f)));
            Assert.Equal("1A 0D 01 00 00 00", DataLogTransferController.DateText(new byte[] { 26, 13, 1, 0, 0, 0 }));
        }
    }

    /// <summary>
    /// Settings save and load: the details written to the settings file, the file copied out
    /// (Save settings) and back (Load settings), and read again.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public async Task SettingsCopiedOutAndBackAreLoaded()
        {
            var ini = clsConfig.GetApplicationIniFilePath();
            var original = File.Exists(ini) ? File.ReadAllBytes(ini) : null;
            try
            {
                var resourceUtil = new ResourceUtil();
                var exported = SimulatedLink.TempFile("settings.ini");
                await resourceUtil.SaveSettingAsync(new DataLoggingDetailsViewModel(null) { RecordInterval = 2.5, RecordTag = "flow", Average2Minutes = true, ArchiveSelection = ReloadArchiveSelection.RELOADED_ONLY });
                clsConfig.CopyFile(ini, exported, true);
                await resourceUtil.SaveSettingAsync(new DataLoggingDetailsViewModel(null) { RecordInterval = 9, RecordTag = "other" });
                clsConfig.CopyFile(exported, ini, true);
                // A key missing from the file leaves the in-code value.
                clsConfig.WriteINIValue("DataLogging", nameof(DataLoggingDetailsViewModel.ExportAllAttributes), null, ini);

                var loaded = new DataLoggingDetailsViewModel(null);
                await resourceUtil.LoadSettingAsync(loaded);

                Assert.True(loaded.ExportAllAttributes);
                Assert.Equal(2.5, loaded.RecordInterval);
                Assert.Equal("flow", loaded.RecordTag);
                Assert.True(loaded.Average2Minutes);
                Assert.Equal(ReloadArchiveSelection.RELOADED_ONLY, loaded.ArchiveSelection);
            }
            finally
            {
                if (original == null)
                    File.Delete(ini);
                else
                    File.WriteAllBytes(ini, original);
            }
        }
    }
}
