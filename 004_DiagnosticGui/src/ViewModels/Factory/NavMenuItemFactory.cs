/*
 * Builds the main navigation entries for a device type, adding each NavItemViewModel in the order
 * of the returned list. Connect comes first and is the only entry that sets IsSelected.
 * Bootloaders, calls with no arguments and first arguments that are not a DeviceType get just
 * Connect and Firmware. Every other DeviceType value gets device-specific pages chosen by a chain
 * of independent if statements, followed by the same four closing entries. Each call creates fresh
 * view models, and every entry targets the Regions.MainNav region.
 */
using System.Collections.Generic;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Factory;
using Diagnostic.Common.ViewModels;
using MaterialDesignThemes.Wpf;

namespace DiagnosticGui.ViewModels.Factory
{
    public class NavMenuItemFactory : IFactory<IEnumerable<NavItemViewModel>>
    {
        #region Implementation of IFactory<out IEnumerable<NavItemViewModel>>

        /// <summary>
        /// Returns a new list on each call, and the result depends only on parameters[0]. A call
        /// with no arguments gets an empty array and reaches the two-entry fallback at the end, but
        /// an explicit null array fails at the Length check.
        /// </summary>
        public IEnumerable<NavItemViewModel> GetInstance(params object[] parameters)
        {
            var navItemViewModels = new List<NavItemViewModel>();
            if (parameters.Length != 0)
            {
                DeviceType deviceType;
                var parameter = parameters[0];

                // Only a boxed DeviceType passes this test, so the cast on the next line cannot
                // fail.
                if (parameter is DeviceType)
                {
                    deviceType = (DeviceType)parameter;

                    // Connect is added before any branch, so it heads the list for every device
                    // type and is the preselected entry.
                    navItemViewModels.Add(new NavItemViewModel
                    {
                        Icon = PackIconKind.ElectricalOutlet,
                        Label = "Connect",
                        ToolTip = "Connect to Device / Device Simulation",
                        RegionName = "Regions.MainNav",
                        Target = typeof(ConnectViewModel),
                        IsSelected = true
                    });

                    // A device in its bootloader returns early with only Connect and Firmware, so
                    // none of the device-specific entries below apply to it.
                    if (deviceType == DeviceType.BOOTLOADER_SAME70 ||
                        deviceType == DeviceType.BOOTLOADER_STM32)
                    {
                        // This Firmware entry is the same as the one at the end of the normal path
                        // and the one in the fallback, so a change to its icon, tooltip or target
                        // must be made in all three places.
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.ProgressWrench,
                            Label = "Firmware",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Firmware Upgrade",
                            Target = typeof(FirmwareViewModel)
                        });

                        return navItemViewModels;
                    }

                    // Pipe goes with the meter that has elbow correction and with the devices whose
                    // pipe and aux lists the connect fills; Input/Output only with the latter.
                    if (deviceType == DeviceType.MAGNETIC_PLATFORM ||
                        deviceType == DeviceType.ULTRASONIC_ANALOG_CPL_ONLY ||
                        deviceType == DeviceType.ULTRASONIC_DIGITAL_CPL_ONLY)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.Ruler,
                            Label = "Pipe",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Pipe Configuration",
                            Target = typeof(PipeConfigViewModel)
                        });

                    // Example: ULTRASONIC_ANALOG_CPL_ONLY yields Connect, Pipe, Input/Output, Live
                    // Raw data, Alarms, Events, Device Help and Firmware, eight entries in all.
                    if (deviceType == DeviceType.ULTRASONIC_ANALOG_CPL_ONLY ||
                        deviceType == DeviceType.ULTRASONIC_DIGITAL_CPL_ONLY)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.SetLeftRight,
                            Label = "Input/Output",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Input/Output Configuration",
                            Target = typeof(AuxInputOutputViewModel)
                        });

                    // F4600 meters get the Live page instead of Live Raw data. SYS1000 gets neither
                    // one and receives SYS1000 Analog instead.
                    if (deviceType == DeviceType.F4600_BASE ||
                        deviceType == DeviceType.F4600_HIGH)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.TableSearch,
                            Label = "Live",
                            ToolTip = "Live Values",
                            RegionName = "Regions.MainNav",
                            Target = typeof(LiveF4600ViewModel)
                        });
                    else if (deviceType != DeviceType.SYSTEM_1000)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.About,
                            Label = "Live Raw data",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Live Raw data",
                            Target = typeof(LiveRawViewModel)
                        });

                    // SYSTEM_1000 is the only type that skips both Live branches above, so this
                    // entry takes that position for it.
                    if (deviceType == DeviceType.SYSTEM_1000)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.NavigationOutline,
                            Label = "SYS1000 Analog",
                            RegionName = "Regions.MainNav",
                            ToolTip = "System 1000 Analog Data",
                            Target = typeof(Sys1000AnalogDataViewModel)
                        });

                    // Network and BACNet are always added as a pair. The communication modules are
                    // not in the same groups here as in the Totals group below, so the two lists
                    // must be edited separately.
                    if (deviceType == DeviceType.COMMUNICATION_1000 ||
                        deviceType == DeviceType.F4600_BASE ||
                        deviceType == DeviceType.COMMUNICATION_BOARD ||
                        deviceType == DeviceType.MAGNETIC_PLATFORM ||
                        deviceType == DeviceType.SYSTEM_1000)
                    {
                        // Example: COMMUNICATION_1000 gets Connect, Live Raw data, Network, BACNet
                        // and the closing four, eight entries in all.
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.Ampersand,
                            Label = "Network",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Network Configuration",
                            Target = typeof(NetworkViewModel)
                        });

                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.Apps,
                            Label = "BACNet",
                            RegionName = "Regions.MainNav",
                            ToolTip = "BACNet Object",
                            Target = typeof(BACNetObjectViewModel)
                        });
                    }

                    // Example: MAGNETIC_PLATFORM passes every test except Input/Output, Live,
                    // SYS1000 Analog and the bootloader check. It gets twelve entries: Connect,
                    // Pipe, Live Raw data, Network, BACNet, Totals, Energy, Elbow, Alarms, Events,
                    // Device Help and Firmware.
                    if (deviceType == DeviceType.SYSTEM_1000 ||
                        deviceType == DeviceType.MAGNETIC_PLATFORM ||
                        deviceType == DeviceType.F4600_BASE)
                    {
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.Pencil,
                            Label = "Totals",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Totals",
                            Target = typeof(TotalsViewModel)
                        });

                        // Example: F4600_BASE gets Connect, Live, Network, BACNet, Totals, Energy
                        // and the closing four, ten entries. SYSTEM_1000 also gets ten, with
                        // SYS1000 Analog in place of Live.
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.LightningBolt,
                            Label = "Energy",
                            ToolTip = "Energy attributes",
                            RegionName = "Regions.MainNav",
                            Target = typeof(EnergyViewModel)
                        });
                    }

                    // Elbow follows Totals and Energy and comes just before the shared closing
                    // entries; only MAGNETIC_PLATFORM gets it.
                    if (deviceType == DeviceType.MAGNETIC_PLATFORM)
                        navItemViewModels.Add(new NavItemViewModel
                        {
                            Icon = PackIconKind.VectorCurve,
                            Label = "Elbow",
                            RegionName = "Regions.MainNav",
                            ToolTip = "Elbow Correction",
                            Target = typeof(ElbowCorrectionViewModel)
                        });

                    // The last four entries are shared by every recognised device type, apart from
                    // the bootloaders, which returned earlier.
                    navItemViewModels.Add(new NavItemViewModel
                    {
                        Icon = PackIconKind.Alert,
                        Label = "Alarms",
                        RegionName = "Regions.MainNav",
                        ToolTip = "Alarms and Warnings",
                        Target = typeof(AlarmWarningViewModel)
                    });

                    navItemViewModels.Add(new NavItemViewModel
                    {
                        Icon = PackIconKind.ClipboardPulse,
                        Label = "Events",
                        RegionName = "Regions.MainNav",
                        ToolTip = "Device Events",
                        Target = typeof(EventLogViewModel)
                    });

                    navItemViewModels.Add(new NavItemViewModel
                    {
                        Icon = PackIconKind.HelpCircle,
                        Label = "Device Help",
                        RegionName = "Regions.MainNav",
                        ToolTip = "Device Connection Help",
                        Target = typeof(HelpViewModel)
                    });

                    // Firmware closes the list on this path, as it does on the bootloader and
                    // fallback paths.
                    navItemViewModels.Add(new NavItemViewModel
                    {
                        Icon = PackIconKind.ProgressWrench,
                        Label = "Firmware",
                        RegionName = "Regions.MainNav",
                        ToolTip = "Firmware Upgrade",
                        Target = typeof(FirmwareViewModel)
                    });

                    // Example: F4600_HIGH passes only the Live test, so its list is Connect, Live,
                    // Alarms, Events, Device Help and Firmware. A DeviceType value that no test
                    // names gets the same list, with Live Raw data in place of Live.
                    return navItemViewModels;
                }
            }

            // Reached when there are no arguments or the first one is not a DeviceType. The result
            // is then the same as the bootloader list.
            navItemViewModels.Add(new NavItemViewModel
            {
                Icon = PackIconKind.ElectricalOutlet,
                Label = "Connect",
                ToolTip = "Connect to Device / Device Simulation",
                RegionName = "Regions.MainNav",
                Target = typeof(ConnectViewModel),
                IsSelected = true
            });

            // No device-specific pages come between Connect and Firmware here, because no device
            // type is known.
            navItemViewModels.Add(new NavItemViewModel
            {
                Icon = PackIconKind.ProgressWrench,
                Label = "Firmware",
                RegionName = "Regions.MainNav",
                ToolTip = "Firmware Upgrade",
                Target = typeof(FirmwareViewModel)
            });

            return navItemViewModels;
        }

        #endregion
    }
}
