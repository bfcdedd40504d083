/*
 * Shows the device's network settings on a navigable page, with a side-panel selector for the
 * network mode that decides which group of settings appears. The selector is built once from the
 * "NetworkTypeMask" data field, either when the data service raises DataReady or on the first
 * navigation, and the page is then flagged for a reload. Each visit subscribes to the selector's
 * layout strategy and reloads the selector if flagged, and leaving the page unsubscribes again.
 * When the strategy reports a new selection, the chosen mode is looked up in a fixed table of
 * attribute lists, and one category view model is built from that list and loaded. Changes to
 * bound collections are marshalled onto the UI dispatcher.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Menu;
using DiagnosticGui.ViewModels.Strategy;
using DiagnosticGui.Service;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// View model for network configuration.
    /// </summary>
    public class NetworkViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Sidepanel items.
        /// </summary>
        private SidePanelViewModel sidePanel;

        /// <summary>
        /// Profile view model for selecting the network mode.
        /// </summary>
        private IProfileViewModel<ValuesViewModel> profiles;

        /// <summary>
        /// Container for resolving view model dependencies.
        /// </summary>
        private readonly IContainerProvider container;

        /// <summary>
        /// Service for retrieving device data.
        /// </summary>
        private readonly IDataService dataService;

        /// <summary>
        /// Factory for data displays.
        /// </summary>
        private readonly IFactory<IDataDisplay> factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkViewModel"/> class.
        /// </summary>
        /// <param name="container">Container for resolving view model dependencies.</param>
        /// <param name="dataService">Device data service.</param>
        /// <param name="factory">Factory that creates data display instances.</param>
        public NetworkViewModel(IContainerProvider container, IDataService dataService, IFactory<IDataDisplay> factory)
        {
            this.container = container;
            this.dataService = dataService;
            this.factory = factory;
            // Initializer must run after the fields are assigned, because it subscribes
            // OnDataReady, which reads dataService and factory.
            this.Initializer();
        }

        /// <summary>
        /// Gets the configurations.
        /// </summary>
        public ObservableCollection<CategoryViewModel> Configurations { get; private set; }

        /// <summary>
        /// Gets or sets the side panel items.
        /// </summary>
        public SidePanelViewModel SidePanel
        {
            get => this.sidePanel;
            set => this.SetProperty(ref this.sidePanel, value);
        }

        /// <summary>
        /// Name of the setting in the generic diagnostic database.
        /// </summary>
        private const string AttributeName = "NetworkTypeMask";

        /// <summary>
        /// The profile-layout placement strategy.
        /// </summary>
        private IProfileLayoutStrategy networkModeLayoutStrategy;

        /// <summary>
        /// Dictionary of categories.
        /// </summary>
        private IDictionary<NetworkMode, IList<object>> categories;

        /// <summary>
        /// Flag to indicate viewmodel data should be updated.
        /// </summary>
        private bool isRefresh = true;

        /// <summary>
        /// Initializes the collections, the data handler and the category definitions.
        /// </summary>
        private void Initializer()
        {
            this.Configurations = new ObservableCollection<CategoryViewModel>();
            // The handler is subscribed before any category or side panel exists, so a DataReady
            // raised at any later time finds both collections ready.
            this.dataService.DataReady += new EventHandler(this.OnDataReady);

            this.SidePanel = new SidePanelViewModel();

            // Each list starts with date, time, location tag and protocol, in that order, which is
            // the order the category shows them. The protocol row reads AttributeName, the same
            // field that selects the mode. Modes without a key here leave the page with no
            // category.
            this.categories = new Dictionary<NetworkMode, IList<object>>()
            {
                { NetworkMode.BACNET_MS_TP, new List<object>()
                {
                    new LabelDate() { Label = "Set Date", Value = new Tuple<string, string, string>("curDateYear", "curDateMonth", "curDateDay") },
                    new LabelTime() { Label = "Set Time", Value = new Tuple<string, string, string>("curTimeHour", "curTimeMinute", "curTimeSecond") },
                    new LabelValue() { Label = "Location Tag", Value = "idProductName", },
                    new LabelValue() { Label = "Protocol", Value = AttributeName },
                    new LabelValue() { Label = "BACnet Address", Value = "BacnetDeviceAddress", ToolTip = "17" },
                    new LabelValue() { Label = "Instance Number", Value = "BacnetDeviceInstance", ToolTip = "57017" },
                    new LabelValue() { Label = "Baud Rate", Value = "BaudRate", ToolTip = "38400" },
                    new LabelValue() { Label = "Max Master", Value = "BacnetMaxMaster", ToolTip = "127" }
                }
                },
                {
                    NetworkMode.BACNET_TCP_NA, new List<object>()
                    {
                        new LabelDate() { Label = "Set Date", Value = new Tuple<string, string, string>("curDateYear", "curDateMonth", "curDateDay") },
                        new LabelTime() { Label = "Set Time", Value = new Tuple<string, string, string>("curTimeHour", "curTimeMinute", "curTimeSecond") },
                        new LabelValue() { Label = "Location Tag", Value = "idProductName", },
                        new LabelValue() { Label = "Protocol", Value = AttributeName },
                        new LabelValue() { Label = "BACnet Address", Value = "BacnetDeviceAddress", ToolTip = "17" },
                        new LabelValue() { Label = "Instance Number", Value = "BacnetDeviceInstance", ToolTip = "57017" },
                        new LabelValue() { Label = "Baud Rate", Value = "BaudRate", ToolTip = "38400" },
                        new LabelValue() { Label = "Max Master", Value = "BacnetMaxMaster", ToolTip = "127" }
                    }
                },
                {
                    NetworkMode.BACNET_IP, new List<object>()
                    {
                        new LabelDate() { Label = "Set Date", Value = new Tuple<string, string, string>("curDateYear", "curDateMonth", "curDateDay") },
                        new LabelTime() { Label = "Set Time", Value = new Tuple<string, string, string>("curTimeHour", "curTimeMinute", "curTimeSecond") },
                        new LabelValue() { Label = "Location Tag", Value = "idProductName", },
                        new LabelValue() { Label = "Protocol", Value = AttributeName, ToolTip = "BACnet IP" },
                        new LabelValue() { Label = "Instance Number", Value = "BacnetDeviceInstance", ToolTip = "57017" },
                        new LabelValue() { Label = "IP Address", Value = "NetworkIPAddress", ToolTip = "192.168.1.24" },
                        new LabelValue() { Label = "Subnet Mask", Value = "NetworkSubnetMask", ToolTip = "255.255.255.0" },
                        new LabelValue() { Label = "Gateway Address", Value = "NetworkGatewayAddress", ToolTip = "192.168.1.250" },
                        new LabelValue() { Label = "UDP Port", Value = "NetworkUDPPort", ToolTip = "502" }
                    }
                },
                {
                    NetworkMode.MODBUS_RTU, new List<object>()
                    {
                        new LabelDate() { Label = "Set Date", Value = new Tuple<string, string, string>("curDateYear", "curDateMonth", "curDateDay") },
                        new LabelTime() { Label = "Set Time", Value = new Tuple<string, string, string>("curTimeHour", "curTimeMinute", "curTimeSecond") },
                        new LabelValue() { Label = "Location Tag", Value = "idProductName", },
                        new LabelValue() { Label = "Protocol", Value = AttributeName, ToolTip = "Modbus RTU" },
                        new LabelValue() { Label = "Modbus Address", Value = "BacnetDeviceAddress", ToolTip = "17" },
                        new LabelValue() { Label = "Instance Number", Value = "BacnetDeviceInstance", ToolTip = "57017" },
                        new LabelValue() { Label = "Baud Rate", Value = "BaudRate", ToolTip = "38400" },
                        new LabelValue() { Label = "Parity", Value = "ParityType" },
                        new LabelValue() { Label = "Stop Bits", Value = "StopBits", ToolTip = "1" }
                    }
                },
                {
                    NetworkMode.MODBUS_TCP, new List<object>()
                    {
                        new LabelDate() { Label = "Set Date", Value = new Tuple<string, string, string>("curDateYear", "curDateMonth", "curDateDay") },
                        new LabelTime() { Label = "Set Time", Value = new Tuple<string, string, string>("curTimeHour", "curTimeMinute", "curTimeSecond") },
                        new LabelValue() { Label = "Location Tag", Value = "idProductName", },
                        new LabelValue() { Label = "Protocol", Value = AttributeName, ToolTip = "Modbus TCP" },
                        new LabelValue() { Label = "IP Address", Value = "NetworkIPAddress", ToolTip = "192.168.1.24" },
                        new LabelValue() { Label = "Subnet Mask", Value = "NetworkSubnetMask", ToolTip = "255.255.255.0" },
                        new LabelValue() { Label = "Gateway Address", Value = "NetworkGatewayAddress", ToolTip = "192.168.1.250" },
                        new LabelValue() { Label = "UDP Port", Value = "NetworkUDPPort", ToolTip = "502" }
                    }
                }
            };
        }

        /// <inheritdoc/>
        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            // The page is created on its first visit, after the connect raised DataReady.
            if (this.profiles == null)
            {
                // Calling the handler directly builds the selector if the device field can already
                // be read, and it also sets isRefresh to true, so the reload below runs on this
                // visit.
                this.OnDataReady(this, EventArgs.Empty);
            }

            if (this.networkModeLayoutStrategy != null)
            {
                // Subscribing on every visit is balanced by the unsubscribe in OnNavigatedFrom.
                // Without that, repeated visits would stack handlers and build the category more
                // than once per selection.
                this.networkModeLayoutStrategy.OnLayoutUpdated += new EventHandler<object[]>(this.OnProfileUpdated);
            }

            if (this.isRefresh == true)
            {
                // The flag is reset before the awaits, so a DataReady that arrives while Load runs
                // sets it again and forces a reload on the next visit.
                this.isRefresh = false;
                // The old category is cleared first, so it is gone while the selector reloads and
                // before the strategy reports the restored selection.
                Application.Current.Dispatcher.Invoke(() => { this.Configurations.Clear(); });
                if (this.profiles != null)
                {
                    // profiles can still be null here when the device field could not be read, so
                    // the selector is skipped and the page stays empty.
                    await this.profiles.Load();
                }
            }

            await base.OnNavigated(context, token);
        }

        /// <inheritdoc/>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (this.networkModeLayoutStrategy != null)
            {
                // Removing a newly created delegate works because C# delegate equality compares
                // target and method, so it matches the instance added in OnNavigated.
                this.networkModeLayoutStrategy.OnLayoutUpdated -= new EventHandler<object[]>(this.OnProfileUpdated);
            }

            base.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// Updates the displayed categories based on the selected settings configuration.
        /// </summary>
        private void OnProfileUpdated(object sender, object[] e)
        {
            // The selection arrives as the first array element. It must be a LabelValueViewModel
            // whose ItemValue parses as an integer. An empty array, another type or text such as
            // "abc" leaves the current category untouched.
            if (e.Length > 0 && e[0] is LabelValueViewModel && int.TryParse(((LabelValueViewModel)e[0]).ItemValue, out int mode))
            {
                Application.Current.Dispatcher.Invoke(() => { this.Configurations.Clear(); });

                // The parsed integer is cast without a range check, so a value with no enum member
                // becomes a NetworkMode that GetCategories does not find.
                NetworkMode setting = (NetworkMode)mode;
                var categories = this.GetCategories(setting);
                // For a missing mode the page stays cleared, because the clear above has already
                // run.
                if (categories != null)
                {
                    // A new CategoryViewModel is resolved for each selection rather than reused,
                    // so no state from an earlier mode carries over.
                    var vm = this.container.Resolve<CategoryViewModel>();
                    vm.Name = setting.GetEnumDisplayName();
                    // ToArray copies the list into a new array, but the label objects are the same
                    // instances the table holds for every later selection of this mode.
                    vm.Attributes = categories.ToArray();

                    Application.Current.Dispatcher.Invoke(() => { this.Configurations.Add(vm); });
                    // Load runs after the view model is in the collection, so its values fill in
                    // while it is already visible.
                    vm.Load();
                }
            }
        }

        /// <summary>
        /// Handler when device data is ready.
        /// </summary>
        private void OnDataReady(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The whole check runs on the dispatcher, so DataReady from any thread and the
                // direct call from OnNavigated build the selector only once. All four conditions
                // must hold: no selector yet, the field exists in the database, the read succeeds,
                // and the response is not the default value.
                if (this.profiles == null &&
                    this.dataService.Database.GetDatafieldByName(AttributeName, out DataField d) == true &&
                    this.dataService.ReadAttribute(AttributeName, out clsDataContainer value, out ProtocolMsgType response) == true &&
                    response != default(ProtocolMsgType))
                {
                    // The strategy only exists after device data arrives; OnNavigated builds it
                    // before it subscribes.
                    this.networkModeLayoutStrategy = new MeterConfigurationLayoutStrategy() { Name = "Network Mode" };
                    // The field's cIDList is passed for both list arguments, and the strategy
                    // instance given here is the one whose OnLayoutUpdated OnNavigated subscribes
                    // to.
                    this.profiles = new ProfileConfigurationViewModel(this.dataService, this.factory, this.networkModeLayoutStrategy, d.cIDList, d.cIDList) { IsProfileContentVisible = false, ProfilesLabel = "Network Mode" };
                    // The selector joins the side panel once; later DataReady events do not add
                    // another because profiles is no longer null.
                    this.SidePanel.PanelContents.Add(this.profiles);
                }
            });

            // This flag is set outside the dispatcher call and whether or not the selector was
            // built, so any DataReady makes the next navigation clear and reload.
            this.isRefresh = true;
        }

        /// <summary>
        ///  Get the categories.
        /// </summary>
        private IList<object> GetCategories(NetworkMode mode)
        {
            // The method returns the stored list itself, not a copy, and returns null instead of
            // throwing for a mode with no entry.
            if (this.categories.ContainsKey(mode))
            {
                return this.categories[mode];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        private INotifyPropertyChanged GetOptions()
        {
            return null;
        }
    }
}
