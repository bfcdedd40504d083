using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using DynamicData;
using DiagnosticGui.Controller;
using DiagnosticGui.ViewModels.Details;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The live controllers' reads against the simulated meter. Their constructors take the
    /// application service, whose members name WPF types, so the controllers are made without
    /// their constructor and given only the data service: the steps tested here use nothing else.
    /// </summary>
    public class LiveTests
    {
        [Fact]
        public void CalibrationTableIsReadIntoTheInterpolationValuesUpToTwentyRows()
        {
            var link = new SimulatedLink();
            link.Add("tableitems", 210, 1, AttributeDataType.DATA_TYPE_UINT16, 2, "25");
            for (int i = 0; i < 20; i++)
            {
                link.Add("tablevolt" + i, 210, (byte) (10 + i), AttributeDataType.DATA_TYPE_F64, 8, (i * 0.125).ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Row 5 has no velocity on the meter: the row is still listed, without it.
                if (i != 5)
                {
                    link.Add("tablevel" + i, 210, (byte) (40 + i), AttributeDataType.DATA_TYPE_F64, 8, (i * 1.5).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            link.DataService.InterpolationValues.Add(new CalibrationInterpolatedItem { Index = 99 });

            var controller = Make<LiveController>(("dataService", link.DataService));
            Invoke(controller, "PollingTableUpdate");

            var rows = link.DataService.InterpolationValues.Items.Cast<CalibrationInterpolatedItem>().ToList();
            Assert.Equal(Enumerable.Range(0, 20), rows.Select(row => row.Index));
            Assert.Equal(("0.375000", "4.500000"), (rows[3].Voltage, rows[3].Velocity));
            Assert.Equal(("0.625000", null), (rows[5].Voltage, rows[5].Velocity));
            Assert.Equal(("2.375000", "28.500000"), (rows[19].Voltage, rows[19].Velocity));
            // The live zero page's table shows these rows as read (its constructor binds through
            // RxApp, which names WPF types, so the item type it shows is checked instead).
            var shown = typeof(LiveDetailsViewModel).GetProperty(nameof(LiveDetailsViewModel.InterpolationItems)).PropertyType.GetGenericArguments()[0];
            Assert.All(rows, row => Assert.IsAssignableFrom(shown, row));
        }

        [Fact]
        public void F4600PageAttributesArePolledWithTheirLabels()
        {
            var link = new SimulatedLink();
            link.Add("fmzerostatus", 220, 1, AttributeDataType.DATA_TYPE_UINT8, 1, "2");
            link.Add("fmcyclestogo", 220, 2, AttributeDataType.DATA_TYPE_UINT16, 2, "12");
            link.Add("fmzeroaverages", 220, 3, AttributeDataType.DATA_TYPE_UINT16, 2, "40");
            link.Add("fmoffset", 220, 4, AttributeDataType.DATA_TYPE_F32, 4, "0.25");
            link.Add("fmzeroretrycount", 220, 5, AttributeDataType.DATA_TYPE_UINT16, 2, "1");
            // tofdeltazeroed is not on this meter: a failed read leaves its row as it was.

            var details = new LiveF4600DetailsViewModel();
            foreach (var row in details.Attributes)
            {
                row.ItemLabel = "";
            }
            var controller = Make<LiveF4600Controller>(("dataService", link.DataService), ("attributes", details.Attributes.ToArray()));
            Invoke(controller, "UpdateLiveValues");

            Assert.Equal(
                new[] { ("Status:", "2"), ("Cycles To Go:", "12"), ("Running Zero:", "40"), ("Zero Offset:", "0.25"), ("Retries:", "1"), ("", null) },
                details.Attributes.Select(row => (row.ItemLabel, row.ItemValue)));
        }

        private static T Make<T>(params (string Field, object Value)[] fields)
        {
            var controller = (T) RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var (field, value) in fields)
            {
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, value);
            }
            return controller;
        }

        private static void Invoke(object controller, string method)
        {
            controller.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
        }
    }
}
