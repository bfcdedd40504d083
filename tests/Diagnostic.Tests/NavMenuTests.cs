using System.Linq;
using Diagnostic.Common.Constants;
using DiagnosticGui.ViewModels.Factory;
using Xunit;

namespace Diagnostic.Tests
{
    /// <summary>
    /// The nav menu per device type: Connect first and selected, Firmware last, and the device's
    /// pages between them in the menu's order.
    /// </summary>
    public class NavMenuTests
    {
        [Theory]
        [InlineData(null, "Connect,Firmware")]
        [InlineData(DeviceType.BOOTLOADER_STM32, "Connect,Firmware")]
        [InlineData(DeviceType.SYSTEM_1000, "Connect,SYS1000 Analog,Network,BACNet,Totals,Energy,Alarms,Events,Device Help,Firmware")]
        [InlineData(DeviceType.MAGNETIC_PLATFORM, "Connect,Pipe,Input/Output,Live Raw data,Network,BACNet,Totals,Energy,Elbow,Alarms,Events,Device Help,Firmware")]
        [InlineData(DeviceType.F4600_BASE, "Connect,Input/Output,Live,Network,BACNet,Totals,Energy,Alarms,Events,Device Help,Firmware")]
        [InlineData(DeviceType.F4600_HIGH, "Connect,Input/Output,Live,Alarms,Events,Device Help,Firmware")]
        [InlineData(DeviceType.COMMUNICATION_BOARD, "Connect,Live Raw data,Network,BACNet,Alarms,Events,Device Help,Firmware")]
        [InlineData(DeviceType.FT_3400, "Connect,Live Raw data,Alarms,Events,Device Help,Firmware")]
        public void MenuHoldsTheDevicesPages(DeviceType? deviceType, string labels)
        {
            var items = (deviceType.HasValue
                ? new NavMenuItemFactory().GetInstance(deviceType.Value)
                : new NavMenuItemFactory().GetInstance()).ToList();

            Assert.Equal(labels.Split(','), items.Select(x => x.Label));
            Assert.True(items[0].IsSelected);
            Assert.All(items.Skip(1), x => Assert.False(x.IsSelected));
            Assert.All(items, x => Assert.Equal("Regions.MainNav", x.RegionName));
        }
    }
}
