using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Diagnostic.Common;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Menu;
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
            Assert.Equal(new[] { 0 }, cards.Attributes(3));

            // One column: every instance id; more columns: even slices, the rest left out.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, cards.Instances(new[] { 1, 2, 3, 4, 5, 6, 7 }, 0));
            cards.SetColumns(2);
            Assert.Equal(new[] { 4, 5, 6 }, cards.Instances(new[] { 1, 2, 3, 4, 5, 6, 7 }, 1));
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

        private static DataField Field(string name, byte classId, byte instanceId, byte attributeId)
        {
            return new DataField(name) { cIDList = new clsIDList(classId, instanceId, attributeId) };
        }

        private class Cards : CardNavCategoryViewModel
        {
            public Cards(DiagnosticGui.ViewModels.Abstract.ICardFilter filter, IDataService dataService)
                : base(filter, null, dataService)
            {
            }

            public int Columns() => GetColumnCount();

            public int[] Attributes(int column) => GetAttributeId(column);

            public int[] Instances(int[] instanceIds, int column) => GetInstanceIds(instanceIds, column);

            public void SetColumns(int count) => ColumnsCount = count;
        }

        private class BacnetObjects : BACNetObjectViewModel
        {
            private BacnetObjects() : base(null, null, null, null)
            {
            }

            public bool IsObject(DataField field) => FilterData(field);
        }

        /// <summary>
        /// The data service as the card pages use it: the attribute database and the data-ready
        /// event; the device is not asked.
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
            public bool ReadAttribute(string attribute, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult) => throw new NotSupportedException();
            public bool ReadAttribute(DataField cLocalDataField, out clsDataContainer cDataContainer, out ProtocolMsgType mtResult) => throw new NotSupportedException();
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
