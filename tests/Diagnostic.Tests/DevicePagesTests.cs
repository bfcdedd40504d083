using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Menu;
using DynamicData;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The device pages: device-event export bookkeeping, the card filters, the column layout of
    /// the attribute cards and the BACnet object pattern.
    /// </summary>
    public class DevicePagesTests
    {
        [Fact]
        public void DeviceEventStartIsHeldUntilTheExportIsDoneAndAnInvalidEventIsNotExported()
        {
            DeviceEvents.OverrideAutomationExportPending_ClearAll(nameof(DevicePagesTests));
            Assert.False(clsGlobals.DeviceEventLogExportPending);
            Assert.Equal(DeviceOperation.NONE, clsGlobals.DeviceEventStartOperation);

            long before = LogFile.LogFileCurrentLength();
            DeviceEvents.UpdateLogStartLocation(nameof(DevicePagesTests), DeviceOperation.CONNECT);
            int start = clsGlobals.DeviceEventStartLogLocation;

            Assert.True(clsGlobals.DeviceEventLogExportPending);
            Assert.Equal(DeviceOperation.CONNECT, clsGlobals.DeviceEventStartOperation);
            Assert.InRange(start, before, LogFile.LogFileCurrentLength());

            // While the export is pending, a later operation neither moves the start nor replaces
            // the operation; an event without a device type is rejected and not exported.
            DeviceEvents.UpdateLogStartLocation(nameof(DevicePagesTests), DeviceOperation.EXPORT);
            DeviceEvents.ExportDeviceEvent(nameof(DevicePagesTests), DeviceOperation.ACCESS_LEVEL, DeviceType.NONE, "123", 0, 100);

            Assert.Equal(start, clsGlobals.DeviceEventStartLogLocation);
            Assert.Equal(DeviceOperation.CONNECT, clsGlobals.DeviceEventStartOperation);
            Assert.True(clsGlobals.DeviceEventLogExportPending);

            DeviceEvents.OverrideAutomationExportPending_ClearAll(nameof(DevicePagesTests));
            Assert.Equal(0, clsGlobals.DeviceEventStartLogLocation);
            Assert.False(clsGlobals.DeviceEventLogExportPending);
        }

        [Fact]
        public void ClassFilterPassesByClassAndAttributeFilterOnlyItsOwnAttributes()
        {
            var slope = Field("slope1", 205, 1, 10);
            var offset = Field("offset2", 205, 2, 11);
            var other = Field("flow", 205, 2, 12);
            var foreign = Field("flow", 100, 1, 10);

            var byClass = new ClassCardFilter("Values", 4, new[] { 205, 205 }, new[] { 1, 2 });
            Assert.True(byClass.FilterData(other));
            Assert.False(byClass.FilterData(foreign));
            Assert.False(new ClassCardFilter("None", 4, new int[0], new int[0]).FilterData(slope));

            var byAttribute = new AttributeCardFilter("Slope & offset", 4, new[] { slope, offset });
            Assert.Equal(new[] { 205 }, byAttribute.ClassIds);
            Assert.Equal(new[] { 1, 2 }, byAttribute.InstanceIds);
            Assert.True(byAttribute.FilterData(Field("copy", 205, 2, 11)));
            Assert.False(byAttribute.FilterData(other));
            Assert.False(byAttribute.FilterData(foreign));
        }

        [Fact]
        public void CardColumnsTakeEntriesPerColumnAndTheRemainderGoesToALastColumn()
        {
            var database = TestDatabase.Create();
            for (byte attribute = 1; attribute <= 9; attribute++)
                TestDatabase.Add(database, Field("value" + attribute, 205, (byte)(attribute % 3 + 1), attribute));
            TestDatabase.Add(database, Field("flow", 100, 1, 50));

            var cards = new Cards(new ClassCardFilter("Values", 4, new[] { 205 }, new[] { 1, 2, 3, 4, 5, 6, 7 }),
                new DatabaseOnly(database));

            // 9 fields at 4 per column: two full columns and the ninth under index 2.
            Assert.Equal(2, cards.Columns());
            Assert.Equal(new[] { 1, 2, 3, 4 }, cards.Attributes(0));
            Assert.Equal(new[] { 5, 6, 7, 8 }, cards.Attributes(1));
            Assert.Equal(new[] { 9 }, cards.Attributes(2));

            // One column: every instance id; more columns: slices rounded up, so none is left out.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, cards.Instances(new[] { 1, 2, 3, 4, 5, 6, 7 }, 0));
            cards.SetColumns(2);
            Assert.Equal(new[] { 5, 6, 7 }, cards.Instances(new[] { 1, 2, 3, 4, 5, 6, 7 }, 1));
        }

        [Theory]
        [InlineData("objAHUName1", true)]
        [InlineData("objChillerName12", true)]
        [InlineData("objAHUValue1", false)]
        [InlineData("objName1", false)]
        [InlineData("objAHUName", false)]
        public void BacnetObjectsAreTheObjNameAttributes(string name, bool isObject)
        {
            // The page's constructor needs the application service, which names WPF types, so the
            // rule is reached on an instance made without it.
            var page = (BacnetObjects)RuntimeHelpers.GetUninitializedObject(typeof(BacnetObjects));
            GC.SuppressFinalize(page);

            Assert.Equal(isObject, page.IsObject(new DataField(name)));
        }

        [Fact]
        public async Task AttributeCardListsOnlyItsOwnAttributes()
        {
            // Six attributes at 4 a card, at different attribute ids in their instances, so class
            // x instance x attribute also takes in the gains; each card lists its own share.
            var set = Enumerable.Range(1, 6).Select(i => i % 2 == 1 ? Field("slope" + i, 205, (byte) i, 10) : Field("offset" + i, 205, (byte) i, 11)).ToArray();
            var database = TestDatabase.Create(set);
            TestDatabase.Add(database, Field("gain1", 205, 1, 11));
            var data = new DatabaseOnly(database);
            var columns = new Columns(data);
            var cards = new Cards(new AttributeCardFilter("Slope & offset", 4, set), data, columns.Container);

            await cards.Visit();

            Assert.Equal(new[] { "slope1", "offset2", "slope3", "offset4" }, columns.Listed(0));
            Assert.Equal(new[] { "slope5", "offset6" }, columns.Listed(1));
        }

        [Fact]
        public async Task EnergyColumnWithoutEntriesListsNothingOfTheClass()
        {
            // 40 energy attributes at 20 per column fill two columns; the third, which the page
            // builds too, has none and lists nothing, not the attributes its filter leaves out.
            var database = TestDatabase.Create(Field("energyTotal", 163, 1, 50));
            for (byte attribute = 100; attribute < 140; attribute++)
                TestDatabase.Add(database, Field("energy" + attribute, 163, 1, attribute));
            var data = new DatabaseOnly(database);
            var columns = new Columns(data);
            var page = new Energy(columns.Container, data);

            await page.Visit();

            Assert.Equal(3, page.Categories.Count);
            Assert.Equal(20, columns.Listed(1).Length);
            Assert.Empty(columns.Listed(2));
        }

        [Fact]
        public async Task BacnetPageBuildsOneColumnPerObject()
        {
            // Two objects with two entries each.
            var database = TestDatabase.Create();
            byte id = 1;
            foreach (var name in new[] { "objAHUName1", "objAHUName2", "objChillerName1", "objChillerName2" })
            {
                TestDatabase.Add(database, Field(name, 50, 1, id++));
                TestDatabase.Add(database, Field(name.Replace("Name", "Value"), 50, 1, id++));
            }
            var data = new DatabaseOnly(database);
            var columns = new Columns(data);
            var page = new BacnetObjects(columns.Container, data);

            await page.Visit();

            Assert.Equal(new[] { "AHU", "Chiller" }, page.Categories.Select(x => x.ObjectMarker));
            Assert.Equal(new[] { "objAHUValue1", "objAHUValue2" }, columns.Listed(0));
        }

        [Fact]
        public async Task NetworkPageListsTheDateRowByItsFirstAttribute()
        {
            var link = new SimulatedLink();
            link.Add("curDateYear", 60, 1, AttributeDataType.DATA_TYPE_UINT8, 1, "24");
            link.Add("curDateMonth", 60, 2, AttributeDataType.DATA_TYPE_UINT8, 1, "3");
            link.Add("curDateDay", 60, 3, AttributeDataType.DATA_TYPE_UINT8, 1, "9");
            link.Add("NetworkTypeMask", 60, 4, AttributeDataType.DATA_TYPE_UINT8, 1, "1");
            var provider = Provider<NetworkDataService, ViewModelBase>(link.DataService);

            await provider.Load(
                new LabelDate { Label = "Set Date", Value = Tuple.Create("curDateYear", "curDateMonth", "curDateDay") },
                new LabelValue { Label = "Protocol", Value = "NetworkTypeMask" });

            Assert.Equal(new[] { "Set Date", "Protocol" }, provider.Source().Items.Cast<LabelTextInputViewModel>().Select(x => x.Name));
            Assert.IsType<LabelDateTimeViewModel>(provider.Source().Items.First());
        }

        private static DataField Field(string name, byte classId, byte instanceId, byte attributeId)
        {
            return new DataField(name) { cIDList = new clsIDList(classId, instanceId, attributeId) };
        }

        private class Cards : CardNavCategoryViewModel
        {
            public Cards(DiagnosticGui.ViewModels.Abstract.ICardFilter filter, IDataService dataService, IContainerProvider container = null)
                : base(filter, container, dataService)
            {
            }

            public Task Visit() => OnNavigated(null, CancellationToken.None);

            public int Columns() => GetColumnCount();

            public int[] Attributes(int column) => GetAttributeId(column);

            public int[] Instances(int[] instanceIds, int column) => GetInstanceIds(instanceIds, column);

            public void SetColumns(int count) => ColumnsCount = count;
        }

        private class BacnetObjects : BACNetObjectViewModel
        {
            public BacnetObjects(IContainerProvider container, IDataService dataService)
                : base(container, dataService, new EventAggregator(), new FakeLink { Communication = FakeLink.Device("1.0.0") })
            {
            }

            public bool IsObject(DataField field) => FilterData(field);

            public Task Visit() => Visited(this, () => OnNavigated(null, CancellationToken.None));
        }

        private class Energy : EnergyViewModel
        {
            public Energy(IContainerProvider container, IDataService dataService) : base(container, dataService, new EventAggregator())
            {
            }

            public Task Visit() => Visited(this, () => OnNavigated(null, CancellationToken.None));
        }

        /// <summary>
        /// A polling page's visit: the application service it subscribes to names WPF types, so a
        /// stand-in takes its place; the polling stops when the visit is over.
        /// </summary>
        private static async Task Visited<T>(PoolingFilteredViewModel<T> page, Func<Task> visit) where T : Diagnostic.Common.Loading.ILoader, IDataViewModel
        {
            typeof(PoolingFilteredViewModel<T>).GetField("applicationObserver", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(page, Fake<IObserverNotifier<ApplicationStates>>.Create((method, args) => null, out _));
            page.ActivityHandler = (sender, args) => { };
            await visit();
            page.OnNavigatedFrom(null);
        }

        /// <summary>
        /// The container as the pages use it: each column view model it makes loads through a data
        /// service of its own (FilteredDataService or PatternFilteredDataService) over the given
        /// one. The application service, which names WPF types, resolves to nothing.
        /// </summary>
        private sealed class Columns
        {
            private readonly List<DataProviderBase<LabelTextInputViewModel>> loaded = new List<DataProviderBase<LabelTextInputViewModel>>();

            public readonly IContainerProvider Container;

            public Columns(IDataService dataService)
            {
                Container = Fake<IContainerProvider>.Create((method, args) => args[0] is Type type && type.IsSubclassOf(typeof(ReactiveDataViewModel<LabelTextInputViewModel>)) ? Column(type, dataService) : null, out _);
            }

            public string[] Listed(int column) => loaded[column].Source().Items.Select(x => x.AttributeName).ToArray();

            private object Column(Type type, IDataService dataService)
            {
                // The view model's constructor binds through RxApp, which names WPF types.
                var column = RuntimeHelpers.GetUninitializedObject(type);
                var provider = type == typeof(FilteredViewModel)
                    ? (DataProviderBase<LabelTextInputViewModel>) Provider<FilteredDataService, LabelTextInputViewModel>(dataService)
                    : Provider<PatternFilteredDataService, LabelTextInputViewModel>(dataService);
                typeof(ReactiveDataViewModel<LabelTextInputViewModel>).GetField("DataProvider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(column, provider);
                loaded.Add(provider);
                return column;
            }
        }

        /// <summary>
        /// A page's data service over the given one. Its constructor subscribes to the application
        /// service, which names WPF types, so it is made without it.
        /// </summary>
        private static T Provider<T, TData>(IDataService dataService) where T : DataProviderBase<TData>
        {
            var provider = (T) RuntimeHelpers.GetUninitializedObject(typeof(T));
            GC.SuppressFinalize(provider);
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IDataService), dataService);
            foreach (var (name, value) in new (string, object)[] { ("DataService", dataService), ("Container", container), ("items", new SourceList<TData>()) })
                typeof(DataProviderBase<TData>).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, value);
            return provider;
        }

        /// <summary>
        /// The data service as the card pages use it: the attribute database and the data-ready
        /// event; the device is not asked, so reads get no answer.
        /// </summary>
        private class DatabaseOnly : IDataService
        {
            public DatabaseOnly(clsCSVDatabase database) => Database = database;

            public EventHandler DataReady { get; set; }
            public clsCSVDatabase Database { get; }
            public HelpDatabase HelpDatabase => null;
            public clsCSVDatabase BasicsDatabase => null;
            public bool IsConnected => false;
            public Action RedirectAction { get; set; }
            public Task LoadBasicDatabase(string firmwareVersion) => throw new NotSupportedException();
            public void SetCurrentConnection(IDeviceCommunication communication) => throw new NotSupportedException();
            public bool ReadAttribute(string attribute, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult) => NoAnswer(out cDataContainer, out mtResult);
            public bool ReadAttribute(DataField cLocalDataField, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult) => NoAnswer(out cDataContainer, out mtResult);
            private static bool NoAnswer(out clsDataContainer cDataContainer, out ProtocolMsgType mtResult)
            {
                cDataContainer = null;
                mtResult = ProtocolMsgType.NO_RESPONSE;
                return false;
            }
            public bool WriteAttribute(DataField dataField, string value, bool writeOnly, out ProtocolMsgType mtLocal) => throw new NotSupportedException();
            public bool WriteAttribute(DataField dataField, byte[] baValue, bool boolWriteOnly, out ProtocolMsgType mtLocal) => throw new NotSupportedException();
            public void ReadFieldCharacterizationAttributes() => throw new NotSupportedException();
            public ProtocolMsgType WriteAttribute(DataField dataField, string value, byte[] baVal, bool boolWriteOnly = false) => throw new NotSupportedException();
            public bool SetCaptionForPickListAttribute(string sAttribute, IKeyValues target, string key, PickListLabelCaptionFormat eFormat) => throw new NotSupportedException();
            public bool GetPickListFullDescriptionCaption_UseExistingStringValue(string sAttribute, string stringValue, out string stringPickListFullCaptionReturn, PickListLabelCaptionFormat eFormat) => throw new NotSupportedException();
            public void RaiseDataReady() => throw new NotSupportedException();
            public string stripEnumfromPickList(string fullString) => throw new NotSupportedException();
        }
    }
}
