using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using Prism.Services.Dialogs;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// An interface answered by a function of the called method and its arguments; calls are kept.
    /// </summary>
    public class Fake<T> : DispatchProxy
    {
        public Func<MethodInfo, object[], object> Answer = (method, args) => null;
        public readonly List<string> Calls = new List<string>();

        public static T Create(Func<MethodInfo, object[], object> answer, out Fake<T> fake)
        {
            var proxy = Create<T, Fake<T>>();
            fake = (Fake<T>)(object)proxy;
            fake.Answer = answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (Calls)
                Calls.Add(targetMethod.Name);
            var result = Answer(targetMethod, args);
            if (result == null && targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void))
                return Activator.CreateInstance(targetMethod.ReturnType);
            return result;
        }
    }

    /// <summary>
    /// A device link whose connection answer is set by the test.
    /// </summary>
    internal sealed class FakeLink : ICommunicationService
    {
        public bool ConnectAnswer;
        public int Connects, Disconnects;

        public bool IsBootLoaderActive => false;
        public string CommunicationInfo => "";
        public IDeviceCommunication Communication { get; set; }
        public Task<bool> Connect(CancellationToken token, bool isBootLoader = false) { Connects++; return Task.FromResult(ConnectAnswer); }
        public Task<bool> Disconnect(CancellationToken token) { Disconnects++; return Task.FromResult(true); }
        public Task ConnectUsb(CancellationToken token, params object[] parameters) => Task.CompletedTask;
        public Task ConnectSerial(CancellationToken token, params object[] parameters) => Task.CompletedTask;
        public Task ConnectDetect(CancellationToken token, params object[] parameters) => Task.CompletedTask;
        public Task ConnectSelect(CancellationToken token, params object[] parameters) => Task.CompletedTask;
        public Task ConnectFirmware(CancellationToken token, params object[] parameters) => Task.CompletedTask;

        public static IDeviceCommunication Device(string firmwareVersion) =>
            Fake<IDeviceCommunication>.Create((method, args) => method.Name switch
            {
                "get_IsConnected" => true,
                "get_msDefaultFirmwareVersion" => firmwareVersion,
                _ => null
            }, out _);
    }

    /// <summary>
    /// The firmware update: the manifest and images served over loopback HTTP, the cache in a
    /// temporary application data folder, the newest archive per device and its safe extraction.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string appData = Path.Combine(Path.GetTempPath(), "update-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string cache;

        public UpdateTests()
        {
            // The application data folder (the firmware cache) is the XDG configuration folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            cache = Path.Combine(clsConfig.ApplicationDataFolder, "Diagnostic_GUI");
            Assert.StartsWith(appData, cache);
            Directory.CreateDirectory(cache);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
        }

        private static byte[] Zip(params string[] entries)
        {
            using var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var name in entries)
                {
                    using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                    writer.Write("content of " + name);
                }
            }
            return stream.ToArray();
        }

        [Fact]
        public async Task CheckDownloadsTheManifestAndImageAndFindsTheNewerFirmware()
        {
            // A free loopback port for the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var root = $"http://127.0.0.1:{port}/";
            var files = new Dictionary<string, byte[]>
            {
                ["/latest.txt"] = Encoding.ASCII.GetBytes($"[MAGNETIC_PLATFORM]\r\nFIRMWARE={root}MAGNETIC_PLATFORM__v2.1.0.zip\r\n"),
                ["/MAGNETIC_PLATFORM__v2.1.0.zip"] = Zip("MAGNETIC_PLATFORM.bin.encrypted.hex", "../escape.txt"),
            };
            var requests = new List<string>();

            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // The server stops by itself after 30 s at the latest.
            using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            stop.Token.Register(listener.Stop);
            var server = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var path = context.Request.Url.AbsolutePath;
                    lock (requests) requests.Add(path);
                    if (files.TryGetValue(path, out var body))
                        context.Response.OutputStream.Write(body);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });

            // The manifest address is the program's setting; the settings file is put back afterwards.
            var ini = clsConfig.GetApplicationIniFilePath();
            var previousSettings = File.Exists(ini) ? File.ReadAllBytes(ini) : null;
            clsConfig.WriteINIValue("Update", "ManifestUrl", root + "latest.txt", ini);
            try
            {
                clsGlobals.DeviceType = DeviceType.MAGNETIC_PLATFORM;
                var service = new UpdateService(new FakeLink { Communication = FakeLink.Device("2.0.5") }, null);
                var messages = new List<string>();
                var detected = false;
                service.OnUpdate += (s, message) => messages.Add(message);
                service.UpdateDetected += (s, e) => detected = true;

                await service.CheckForUpdates(CancellationToken.None);

                Assert.Equal(new[] { "/latest.txt", "/MAGNETIC_PLATFORM__v2.1.0.zip" }, requests);
                Assert.Equal(new Version(2, 0, 5), service.CurrentVersion);
                Assert.Equal(new Version(2, 1, 0), service.UpdateVersion);
                Assert.True(detected);
                Assert.Contains(messages, x => x.Contains("2.1.0 is available"));
                Assert.True(File.Exists(Path.Combine(cache, "MAGNETIC_PLATFORM__v2.1.0.zip")));
                Assert.True(File.Exists(Path.Combine(cache, "MAGNETIC_PLATFORM.bin.encrypted.hex")));
                // The "../" entry is not written outside the cache.
                Assert.False(File.Exists(Path.Combine(appData, "escape.txt")));

                // Once cached, the image is not downloaded again; an unreachable server leaves the cache in use,
                // and its failure stays in the message the window shows last.
                listener.Stop();
                await service.CheckForUpdates(CancellationToken.None);
                Assert.Equal(2, requests.Count);
                Assert.StartsWith("Unable to download the firmware (ERROR)", messages[^1]);
                Assert.Equal(new Version(2, 1, 0), service.UpdateVersion);
            }
            finally
            {
                if (previousSettings != null)
                    File.WriteAllBytes(ini, previousSettings);
                else
                    File.Delete(ini);
                listener.Close();
                await server;
            }
        }

        [Fact]
        public void ExtractorTakesTheNewestArchiveOfTheDeviceOnlyWhenNewer()
        {
            File.WriteAllBytes(Path.Combine(cache, "SYSTEM_1000__v1.6.0.zip"), Zip("sys1.bin.encrypted.hex"));
            File.WriteAllBytes(Path.Combine(cache, "SYSTEM_1000__v2.0.0.zip"), Zip("sys2.bin.encrypted.hex"));
            File.WriteAllBytes(Path.Combine(cache, "F4600_BASE__v9.0.0.zip"), Zip("f4600.bin.encrypted.hex"));

            // A version 1 SYSTEM_1000 takes only version 1 archives.
            var extractor = new ExtractorUpdater();
            Assert.Equal(Path.Combine(cache, "sys1.bin.encrypted.hex"), extractor.Extract("SYSTEM_1000", "1.5.0"));
            Assert.Equal(new Version(1, 6, 0), extractor.AvailableVersion);

            // Otherwise the newest of the device's archives, and nothing when it is not newer.
            Assert.Equal("", extractor.Extract("SYSTEM_1000", "2.0.0"));
            Assert.Equal(new Version(2, 0, 0), extractor.AvailableVersion);
            Assert.False(File.Exists(Path.Combine(cache, "sys2.bin.encrypted.hex")));

            // A blank device (255.255.255) or a skipped version check takes it anyway.
            Assert.Equal(Path.Combine(cache, "sys2.bin.encrypted.hex"), extractor.Extract("SYSTEM_1000", "255.255.255"));
            Assert.Equal(Path.Combine(cache, "sys2.bin.encrypted.hex"), extractor.Extract("SYSTEM_1000", "3.0.0", true));

            // No archive for the device.
            Assert.Equal("", extractor.Extract("MAGNETIC_PLATFORM", "1.0.0"));
            Assert.Equal(new Version(0, 0, 0), extractor.AvailableVersion);

            // Versions compare by number (1.10 is newer than 1.6), and folder entries are skipped.
            File.WriteAllBytes(Path.Combine(cache, "SYSTEM_1000__v1.10.0.zip"), Zip("docs/", "sys10.bin.encrypted.hex"));
            Assert.Equal(Path.Combine(cache, "sys10.bin.encrypted.hex"), extractor.Extract("SYSTEM_1000", "1.5.0"));
        }
    }

    /// <summary>
    /// Command-line automation: the arguments into a command, and the state sequence of a run
    /// over the simulated meter.
    /// </summary>
    public class CommandLineTests
    {
        private readonly List<string> prompts = new List<string>();

        /// <summary>
        /// The operator's prompts are noted; a Yes/No prompt is answered by retry.
        /// </summary>
        private CommandLineService NewService(Func<bool> retry = null)
        {
            var messages = Fake<IUserMessageService>.Create((method, args) =>
            {
                lock (prompts) prompts.Add(method.Name);
                return new DialogResult(!method.Name.EndsWith("_YesNo") ? ButtonResult.OK : retry?.Invoke() == true ? ButtonResult.Yes : ButtonResult.No);
            }, out _);
            return new CommandLineService(messages);
        }

        [Fact]
        public void ArgumentsBecomeCommandFlagsAndFiles()
        {
            var service = NewService();

            Assert.False(service.ParseArguments(new string[0]));
            Assert.Equal(CommandLineState.INITIALIZE, service.ExportState);

            Assert.True(service.ParseArguments(new[] { "import_cal_recalc_factor_table_export_cal", "cal.csv", "out/results.csv" }));
            Assert.Equal(CommandLineCommand.import_cal_recalc_factor_table_export_cal, service.Command);
            Assert.Equal((false, true, true, false, true), (service.ExportAll, service.ExportCal, service.ImportCal, service.RecalcTable, service.RecalcFactorTable));
            Assert.Equal(Path.GetFullPath("cal.csv"), service.Source);
            Assert.Equal(Path.GetFullPath("out/results.csv"), service.Results);
            Assert.Equal(CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT, service.ExportState);

            Assert.True(service.ParseArguments(new[] { "export_all", "all.csv" }));
            Assert.Equal((true, false, false, ""), (service.ExportAll, service.ExportCal, service.ImportCal, service.Source));

            // Unknown commands, numbers, wrong case or a missing file end the program at once.
            foreach (var wrong in new[] { new[] { "export_everything", "a.csv" }, new[] { "1", "a.csv" }, new[] { "EXPORT_ALL", "a.csv" }, new[] { "import_cal_export_cal", "a.csv" } })
            {
                Assert.False(service.ParseArguments(wrong));
                Assert.Equal((CommandLineState.COMPLETE_ERROR_EXIT_NOW, ExitCodes.Incorrect), (service.ExportState, service.ExitCode));
            }
            Assert.Equal(4, prompts.Count(x => x == nameof(IUserMessageService.ShowUnknownCommandLineArguments)));

            // A file on drive C: given to the program is shown, and the program carries on.
            Assert.False(service.ParseArguments(new[] { @"C:\data\meter.csv" }));
            Assert.Equal(CommandLineState.COMPLETE_ERROR_DO_NOT_EXIT, service.ExportState);
            Assert.Contains(nameof(IUserMessageService.ShowCommandLineStartsWithC), prompts);
        }

        /// <summary>
        /// The record operations over the simulated meter, with the import and the recalculation
        /// only noted.
        /// </summary>
        private static IRecordOperationsService Operations(SimulatedLink link, out Fake<IRecordOperationsService> fake)
        {
            var real = new RecordOperationsService(null, link.DataService, null, null);
            return Fake<IRecordOperationsService>.Create((method, args) => method.Name switch
            {
                nameof(IRecordOperationsService.MPCLoadValuesWrapper) => Task.FromResult(true),
                nameof(IRecordOperationsService.MPCRecalculateWrapper) => null,
                _ => method.Invoke(real, args)
            }, out fake);
        }

        [Fact]
        public async Task ImportRecalculateExportRunsEveryStateAndEndsWithSuccess()
        {
            var link = new SimulatedLink();
            link.Database.dbMPC_ImportExport = new Dictionary<string, DataField> { ["flowrate"] = link.Database.dbMain["flowrate"] };
            var folder = Path.GetDirectoryName(SimulatedLink.TempFile("x"));
            File.WriteAllText(Path.Combine(folder, "cal.csv"), "Attribute,Value\nFlowRate,3\n");

            var service = NewService();
            var states = new List<(CommandLineState, CommandLineStateStatus)>();
            service.OnStateStatus = (state, status) => states.Add((state, status));
            Assert.True(service.ParseArguments(new[] { "import_cal_recalc_table_export_cal", Path.Combine(folder, "cal.csv"), Path.Combine(folder, "results.csv") }));

            var device = new FakeLink { Communication = link.Communication };
            var exitCode = await service.Run(device, link.DataService, Operations(link, out var operations), CancellationToken.None);

            Assert.Equal(ExitCodes.Success, exitCode);
            Assert.Equal(CommandLineState.END_PROGRAM, service.ExportState);
            Assert.Equal((0, 1), (device.Connects, device.Disconnects));
            var run = new[]
            {
                CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT, CommandLineState.CREATE_COMMANDLINE_OBJECT, CommandLineState.ATTEMPT_CONNECT,
                CommandLineState.EXPORT_INITIAL_VALUES, CommandLineState.IMPORT_CALIBRATION_DATA, CommandLineState.SEND_RECALCULATE_COMMAND,
                CommandLineState.EXPORT_FINAL_DATA, CommandLineState.DISCONNECT, CommandLineState.VERIFY_OUTPUT_FILE, CommandLineState.APPEND_RESULTS_TO_OUTPUT_FILE,
            };
            Assert.Equal(run.SelectMany(x => new[] { (x, CommandLineStateStatus.PROCESSING), (x, CommandLineStateStatus.VALID) })
                .Append((CommandLineState.COMPLETE_VALID, CommandLineStateStatus.VALID)), states);
            Assert.Equal(new[] { nameof(IRecordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile), nameof(IRecordOperationsService.MPCLoadValuesWrapper),
                nameof(IRecordOperationsService.MPCRecalculateWrapper), "get_MPCReadingPending", nameof(IRecordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile) },
                operations.Calls);

            Assert.Equal(new[] { "SerialNumber, " + SimulatedLink.Serial, "Attribute,Value", "flowrate,12.5" }, File.ReadAllLines(Path.Combine(folder, "results_Initial.csv")));
            Assert.Equal(File.ReadAllLines(Path.Combine(folder, "results_Initial.csv")), File.ReadAllLines(Path.Combine(folder, "results_Final.csv")));
            var row = Assert.Single(File.ReadAllLines(Path.Combine(folder, "results.csv"))).Split(',');
            Assert.Equal(new[] { "import_cal_recalc_table_export_cal", Path.Combine(folder, "cal.csv"), Path.Combine(folder, "results_Initial.csv"), Path.Combine(folder, "results_Final.csv"), "VALID", "" }, row.Skip(1));
        }

        [Fact]
        public async Task CommandLineImportTakesTheSourceFile()
        {
            var link = new SimulatedLink();
            var folder = Path.GetDirectoryName(SimulatedLink.TempFile("x"));
            File.WriteAllText(Path.Combine(folder, "cal.csv"), "Attribute,Value\nFlowRate,3\n");
            var service = NewService();
            Assert.True(service.ParseArguments(new[] { "import_cal_export_cal", Path.Combine(folder, "cal.csv"), Path.Combine(folder, "results.csv") }));
            LogFile.ReturnAndClearConsoleList();

            // No file dialog is shown. The copy of the device values kept before an import needs the
            // application service, which names WPF types and is not made here, so the import stops
            // there; the log names the file it was writing from.
            Assert.False(await new RecordOperationsService(null, link.DataService, null, service).MPCLoadValuesWrapper(FileTypeEnum.MPC_EXPORT_FILE, true));
            var log = string.Join("\n", LogFile.ReturnAndClearConsoleList());
            Assert.DoesNotContain("No File Selected", log);
            Assert.Contains("Error Writing Attributes from " + Path.Combine(folder, "cal.csv"), log);
        }

        [Fact]
        public async Task ExportWithoutADeviceFailsAtConnectAndExitsNotFound()
        {
            var link = new FakeLink { ConnectAnswer = false };
            var folder = Path.GetDirectoryName(SimulatedLink.TempFile("x"));
            // The operator retries once, then gives up, and acknowledges the error at the second look.
            var asked = 0;
            var service = NewService(() => ++asked < 2);
            var looks = 0;
            service.IsErrorAcknowledged = () => ++looks > 1;
            var states = new List<(CommandLineState, CommandLineStateStatus)>();
            service.OnStateStatus = (state, status) => states.Add((state, status));
            Assert.True(service.ParseArguments(new[] { "export_cal", Path.Combine(folder, "results.csv") }));

            var exitCode = await service.Run(link, null, null, CancellationToken.None);

            Assert.Equal(ExitCodes.NotFound, exitCode);
            Assert.Equal(2, link.Connects);
            Assert.Equal((CommandLineState.ATTEMPT_CONNECT, CommandLineStateStatus.ERROR), states[^2]);
            Assert.Equal((CommandLineState.COMPLETE_ERROR_EVENTUAL_EXIT, CommandLineStateStatus.ERROR), states[^1]);
            Assert.Equal(CommandLineState.END_PROGRAM, service.ExportState);
            Assert.Equal(2, looks);
            Assert.Equal(2, prompts.Count(x => x == nameof(IUserMessageService.WarnUnableToDetectDeviceForCommandLineAutomation_YesNo)));
            Assert.Single(service.ErrorList);
            Assert.EndsWith(",ERROR,State ATTEMPT_CONNECT failed; cannot continue (NotFound).", Assert.Single(File.ReadAllLines(Path.Combine(folder, "results.csv"))));
        }
    }
}
