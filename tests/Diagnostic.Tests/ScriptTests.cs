using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Communication.Port;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Scripts;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Scripts;
using Diagnostic.Simulation.Communication.Port;
using Prism.Unity;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The terminal's one-line commands (ScriptProcessor), script files (FileScriptProcessor) and the
    /// script API's DeviceAttribute, all through the data service connected to the simulated meter.
    /// They run alone: their exchanges would count in another test's communications log.
    /// </summary>
    [Collection(nameof(ScriptTests))]
    public class ScriptTests
    {
        private readonly DataService dataService;
        private readonly CountingPort port;

        public ScriptTests()
        {
            // The data service is given the database by reflection, where its loader would set it.
            var database = TestDatabase.Create();
            TestDatabase.Add(database, "PipeSize", 204, 11, AttributeDataType.DATA_TYPE_UINT16, 2, "300");
            TestDatabase.Add(database, "MacId", 204, 12, AttributeDataType.DATA_TYPE_UINT8, 1, "0");
            TestDatabase.Add(database, "Counter", 204, 13, AttributeDataType.DATA_TYPE_UINT16, 2, "0");
            TestDatabase.Add(database, "Rate", 204, 14, AttributeDataType.DATA_TYPE_F32, 4, "0");
            TestDatabase.Add(database, "Offset", 204, 15, AttributeDataType.DATA_TYPE_INT8, 1, "0");
            TestDatabase.Add(database, "Tag", 204, 16, AttributeDataType.DATA_TYPE_STRING, 16, "none");

            var access = new AccessLevels();
            dataService = new DataService(null, access, null);
            typeof(DataService).GetProperty(nameof(DataService.Database)).SetValue(dataService, database);

            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IResourceUtil), new ResourceUtil());
            port = new CountingPort(new SerialPortSimulation(dataService, container));
            var link = new clsCommunications(port, 255, null, access, dataService, null);
            Assert.True(link.OpenPort("SIM", 115200));
            dataService.SetCurrentConnection(link);
        }

        [Fact]
        public async Task OneLineCommandsReadWriteRepeatAndCompute()
        {
            var processor = new ScriptProcessor(dataService, null, new AccessLevels(), null, false);

            Assert.True(await processor.ProcessInput("PipeSize = 450"));
            Assert.Contains("WRITE  of 'PipeSize',  Value: '450' successful.", processor.LastOperationResult);

            Assert.True(await processor.ProcessInput("PipeSize=PipeSize+50"));
            Assert.True(await processor.ProcessInput("PipeSize?"));
            Assert.Contains("READ of 'PipeSize', Value: '500' successful.", processor.LastOperationResult);
            Assert.True(await processor.ProcessInput("PipeSize=PipeSize-100"));
            Assert.Equal(400, Read("PipeSize").Uint16type);

            // Signed 8-bit math keeps the sign; a quoted string keeps its spaces.
            Assert.True(await processor.ProcessInput("Offset = -5"));
            Assert.True(await processor.ProcessInput("Offset=Offset+3"));
            Assert.Equal((sbyte) -2, Read("Offset").GetValue());
            Assert.True(await processor.ProcessInput("Tag = \"Pump room 2\""));
            Assert.Equal("Pump room 2", Read("Tag").Stringtype);

            // "!3" reads three times.
            var before = port.Writes;
            Assert.True(await processor.ProcessInput("PipeSize!3"));
            Assert.Equal(3, port.Writes - before);
        }

        [Fact]
        public async Task InlineIfComparesTheAttributeAndBadLinesAreRejected()
        {
            var processor = new ScriptProcessor(dataService, null, new AccessLevels(), null, false);

            Assert.True(await processor.ProcessInput("if (PipeSize == 300)MacId=4elseMacId=5"));
            Assert.Equal(4, Read("MacId").Uint8type);
            Assert.True(await processor.ProcessInput("if (PipeSize == 7)MacId=6elseMacId=5"));
            Assert.Equal(5, Read("MacId").Uint8type);
            // No else: a false condition leaves the attribute alone.
            Assert.True(await processor.ProcessInput("if (PipeSize == 7)MacId=9"));
            Assert.Equal(5, Read("MacId").Uint8type);

            Assert.False(await processor.ProcessInput("hello world"));
            Assert.Contains("Input not valid: \"hello world\"", processor.LastOperationResult);
        }

        [Theory]
        [InlineData(5, 100, 3f)]
        [InlineData(6, 200, 4.25f)]
        public async Task ScriptFileRunsIfElseLoopDelayAndStopsAtExit(int macId, int pipeSize, float rate)
        {
            var processor = new FileScriptProcessor(dataService, null, new AccessLevels(), null);
            var script = new[]
            {
                "; comment lines are skipped: PipeSize=1",
                $"MacId={macId}",
                "Rate=2.75",
                "if (MacId == 5)",
                "{",
                "PipeSize=100",
                "Rate=1.5",
                "}",
                "else",
                "{",
                "PipeSize=200",
                "}",
                "//PipeSize=1",
                "for (i=0:3)",
                "{",
                "Counter=Counter+1",
                "    //    Counter = Counter + 1",
                "Rate=Rate+0.5",
                "}",
                "delay(0)",
                "delay(20,ms)",
                "exit()",
                "PipeSize=999",
            };

            // A delay in milliseconds must not wait minutes.
            var run = processor.ProcessInput(script);
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(await run);

            Assert.Equal(pipeSize, Read("PipeSize").Uint16type);
            Assert.Equal(rate, Read("Rate").F32type);
            Assert.Equal(3, Read("Counter").Uint16type);
            Assert.False(processor.IsActive);
        }

        [Fact]
        public void DeviceAttributeReadsThroughDevice()
        {
            Device.DataService = dataService;

            var byName = new DeviceAttribute("PipeSize");
            var byIds = new DeviceAttribute(204, 1, 11);

            Assert.Equal(ProtocolMsgType.READ, byName.Status);
            Assert.Equal(AttributeDataType.DATA_TYPE_UINT16, byName.DataType);
            Assert.Equal("PipeSize", byIds.Id);
            Assert.True(byName == byIds);
            Assert.False(byName == null);
            Assert.True(byName != null);
            Assert.Throws<DataException>(() => new DeviceAttribute(204, 1, 99));
            Assert.Throws<TaskCanceledException>(() => new DeviceAttribute("NoSuchAttribute"));
        }

        private clsDataContainer Read(string name)
        {
            Assert.True(dataService.ReadAttribute(name, out var value, out _));
            return value;
        }

        /// <summary>
        /// The simulation port, counting the requests written to the meter.
        /// </summary>
        private sealed class CountingPort : ISerialPort
        {
            private readonly ISerialPort port;

            public CountingPort(ISerialPort port) => this.port = port;

            public int Writes { get; private set; }

            public bool IsOpen => port.IsOpen;
            public int BytesToRead => port.BytesToRead;
            public string PortName { get => port.PortName; set => port.PortName = value; }
            public int BaudRate { get => port.BaudRate; set => port.BaudRate = value; }
            public int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }
            public int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }

            public void Open() => port.Open();
            public void Close() => port.Close();
            public int ReadByte() => port.ReadByte();
            public int Read(byte[] buffer, int offset, int count) => port.Read(buffer, offset, count);
            public void DiscardInBuffer() => port.DiscardInBuffer();

            public void Write(byte[] buffer, int offset, int count)
            {
                Writes++;
                port.Write(buffer, offset, count);
            }
        }
    }

    [CollectionDefinition(nameof(ScriptTests), DisableParallelization = true)]
    public class ScriptTestsCollection
    {
    }
}
