/*
 * Builds a configuration screen with a side panel of selectors (meter configuration, profiles, and
 * later medium and medium percentage) and a diagram view model chosen from the selected profile.
 * Navigating in subscribes to layout-updated events of the meter and profile strategies, then
 * loads the meter and profile selectors in that order and signals `isLoading` when both are done.
 * A meter selection rewrites the profile strategy's data details and refreshes the selected
 * profile. A profile update picks a diagram, builds one loaded configuration view model per
 * attribute, replaces the medium side panel entries and hands the configurations to the diagram,
 * but it is dropped while loading is unfinished.
 */
using Diagnostic.Common;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Events;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Diagrams;
using DiagnosticGui.ViewModels.Menu;
using DiagnosticGui.ViewModels.Strategy;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels
{
    public class Sys1000ConfigViewModel : NavigationViewModelBase, IActivityNotifier
    {
        /// <summary>
        /// Static, so profile updates from every instance of this view model are serialized against
        /// each other, not just within one instance.
        /// </summary>
        private static readonly object syncObject = new object();
        private SidePanelViewModel sidePanel;
        private BindableBase configurationDiagram;

        private readonly IDataService dataService;
        private readonly IFactory<IDataDisplay> factory;
        private readonly IDataManager configurationService;
        private readonly IWindowService windowService;
        private readonly IContainerProvider containerProvider;

        /// <summary>
        /// Starts unsignaled; it is reset when navigation begins and set once both selectors have
        /// loaded, and `OnProfileUpdated` polls it with a zero timeout instead of waiting.
        /// </summary>
        private readonly ManualResetEvent isLoading = new ManualResetEvent(false);
        /// <summary>
        /// `profiles` and `meterConfig` are created once in `Initialize`; `mediumConfig` and
        /// `mediumPercentConfig` start null and are replaced on each handled profile update.
        /// </summary>
        private IProfileViewModel<ValuesViewModel> profiles;
        private IProfileViewModel<ValuesViewModel> meterConfig;
        private IProfileViewModel<ValuesViewModel> mediumConfig;
        private IProfileViewModel<ValuesViewModel> mediumPercentConfig;

        /// <summary>
        /// `profileLayoutStrategy` serves the profile selector and is wrapped by
        /// `mediumLayoutStrategy`; `defaultStrategy` is shared by every per-attribute configuration
        /// built in `OnProfileUpdated`.
        /// </summary>
        private IProfileLayoutStrategy profileLayoutStrategy;
        private IProfileLayoutStrategy mediumLayoutStrategy;
        private IProfileLayoutStrategy meterLayoutStrategy;
        private IProfileLayoutStrategy defaultStrategy;

        /// <summary>
        /// Raised with true and indeterminate progress when a profile update starts, and with false
        /// when it ends on either path.
        /// </summary>
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        /// <summary>
        /// Gets or sets the SidePanel property
        /// </summary>
        public SidePanelViewModel SidePanel
        {
            get { return sidePanel; }
            set { SetProperty(ref sidePanel, value); }
        }

        public BindableBase ConfigurationDiagram
        {
            get => configurationDiagram;
            set => SetProperty(ref configurationDiagram, value);
        }

        public Sys1000ConfigViewModel(IDataService dataService, 
            IFactory<IDataDisplay> factory, 
            IDataManager configurationService, 
            IWindowService windowService,
            IContainerProvider containerProvider)
            : base()
        {
            this.dataService = dataService;
            this.factory = factory;
            this.configurationService = configurationService;
            this.windowService = windowService;
            this.containerProvider = containerProvider;

            // The view model publishes itself before `Initialize` runs, so subscribers receive it
            // while its selectors do not exist yet.
            containerProvider.Resolve<IEventAggregator>()
                .GetEvent<ActivityNotifierEvent>()
                .Publish(this);

            Initialize();
        }

        ~Sys1000ConfigViewModel()
        {
            // Runs the callback, if one is set, when the object is finalized.
            OnDisposeAction?.Invoke(this);
        }

        private void Initialize()
        {
            defaultStrategy = new DefaultProfileLayoutStrategy();
            meterLayoutStrategy = new MeterConfigurationLayoutStrategy()
            {
                Name = "Meter Configuration"
            };

            // `OnMeterUpdated` changes this strategy's data details, so the profile selector and
            // the medium strategy built on it both see the new meter's IDs.
            profileLayoutStrategy = new ProfileLayoutStrategy(dataService);

            meterConfig = new ProfileConfigurationViewModel(dataService,
                factory,
                meterLayoutStrategy,
                new clsIDList(204, 1, 203),
                new clsIDList(204, 1, 203))
            {
                ProfilesLabel = "Meter configuration",
                IsProfileContentVisible = false
            };

            profiles = new ProfileConfigurationViewModel(dataService,
                factory,
                profileLayoutStrategy,
                new clsIDList(204, 1, 100),
                new clsIDList(204, 1, 100));

            mediumLayoutStrategy = new MediumLayoutStrategy(profileLayoutStrategy);

            // Only the meter and profile selectors exist at first; the medium entries are added
            // once a profile update is handled.
            SidePanel = new SidePanelViewModel();
            SidePanel.PanelContents.Add(meterConfig);
            SidePanel.PanelContents.Add(profiles);
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            // Subscribed on every navigation and removed in `OnNavigatedFrom`, so handlers do not
            // pile up across repeated visits.
            profileLayoutStrategy.OnLayoutUpdated += OnProfileUpdated;
            meterLayoutStrategy.OnLayoutUpdated += OnMeterUpdated;

            // Reset before loading so that profile updates raised by the loads themselves are
            // dropped by `OnProfileUpdated` until both loads finish.
            isLoading.Reset();
            await meterConfig.Load();
            await profiles.Load();

            isLoading.Set();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            profileLayoutStrategy.OnLayoutUpdated -= OnProfileUpdated;
            meterLayoutStrategy.OnLayoutUpdated -= OnMeterUpdated;
        }

        /// <summary>
        /// `e[0]` must be the selected `IDataDisplay`. Only "100" and "200" produce details. Each
        /// fills six of the eight slots, and the other two stay null. Any other value leaves
        /// `dataDetails` null, and nothing changes. For example, "200" maps `Temperature1` to
        /// instance 5 of attribute 206 and `Channel1` to instance 3 of attribute 205.
        /// </summary>
        private async void OnMeterUpdated(object sender, object[] e)
        {
            var selectedValue = (IDataDisplay)e[0];
            clsIDList[] dataDetails = null;
            switch (selectedValue.ItemValue)
            {
                case "100":
                    dataDetails = new clsIDList[8];
                    dataDetails[ProfileDataLayout.Temperature1] = new clsIDList(204, 1, 206);
                    dataDetails[ProfileDataLayout.Temperature2] = new clsIDList(204, 2, 206);
                    dataDetails[ProfileDataLayout.Temperature3] = new clsIDList(204, 3, 206);
                    dataDetails[ProfileDataLayout.Temperature4] = new clsIDList(204, 4, 206);
                    dataDetails[ProfileDataLayout.Channel1]     = new clsIDList(204, 1, 205);
                    dataDetails[ProfileDataLayout.Channel2]     = new clsIDList(204, 2, 205);
                    break;
                case "200":
                    dataDetails = new clsIDList[8];
                    dataDetails[ProfileDataLayout.Temperature1] = new clsIDList(204, 5, 206);
                    dataDetails[ProfileDataLayout.Temperature2] = new clsIDList(204, 6, 206);
                    dataDetails[ProfileDataLayout.Temperature3] = new clsIDList(204, 7, 206);
                    dataDetails[ProfileDataLayout.Temperature4] = new clsIDList(204, 9, 206);
                    dataDetails[ProfileDataLayout.Channel1]     = new clsIDList(204, 3, 205);
                    dataDetails[ProfileDataLayout.Channel2]     = new clsIDList(204, 4, 205);
                    break;
            }

            if (dataDetails != null)
            {
                // Details are pushed only when the strategy is the concrete
                // `ProfileLayoutStrategy`; the profile refresh below still runs either way.
                if (profileLayoutStrategy is ProfileLayoutStrategy strategy)
                {
                    strategy.UpdateDataDetails(dataDetails);
                }

                // Re-evaluates the current profile so the layout is rebuilt with the new details.
                await profiles.UpdateSelectedProfile();
            }
        }


        private void OnProfileUpdated(object sender, object parameter)
        {
            // The busy state is raised before the loading check so that both exit paths can clear
            // it symmetrically.
            ActivityHandler(this, new ActivityArgs(true) { IsIndeterminate = true });
            UiServices.SetBusyState();

            // If loading is not finished, this clears the busy state and returns early.
            if (!isLoading.WaitOne(0))
            {
                UiServices.ClearBusyState();
                ActivityHandler(this, new ActivityArgs(false));
                return;
            }

            // Everything under the lock runs synchronously, including blocking on the layout task
            // and on each configuration's `Load`.
            lock (syncObject)
            {
                // The update needs a selected profile, a parameter that is an `object[]` with at
                // least two items, and a data field for the profile's attribute name. Otherwise
                // the current diagram is disposed and cleared.
                if (profiles.SelectedProfile != null &&
                    parameter is object[] items && items.Length > 1 &&
                    dataService.Database.GetDatafieldByName(profiles.SelectedProfile.AttributeName, out DataField dataField))
                {
                    var profile = profiles.SelectedProfile;
                    // The layout call's result is treated as a `Task<object>` whose value maps
                    // each profile display to its `ValuesViewModel`, and the task is blocked on
                    // here.
                    var result = (IDictionary<IDataDisplay, ValuesViewModel>)((Task<object>)profileLayoutStrategy.GetLayout(dataField.cPickList, items[1])).GetAwaiter().GetResult();

                    // The old diagram is disposed before replacement, even when the new profile
                    // maps to no diagram.
                    if (ConfigurationDiagram is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }

                    // The profile's item value selects the diagram type resolved from the
                    // container. Unlisted values give a null diagram, but configurations and
                    // medium menus are still rebuilt below.
                    switch (profile.ItemValue)
                    {
                        case "11":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000CHWEnergySystemViewModel>();
                            break;

                        case "12":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000HHWEnergySystemViewModel>();
                            break;

                        case "13":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000DHWEnergySystemViewModel>();
                            break;

                        case "25":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000TwopipeCHWHHWEnergySystemViewModel>();
                            break;

                        case "26":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000CHWEnergyStorageViewModel>();
                            break;

                        case "27":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000CWEnergySystemViewModel>();
                            break;

                        case "97":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000CHWEnergyStorageBidirecViewModel>();
                            break;

                        case "98":
                            ConfigurationDiagram = containerProvider.Resolve<Sys1000DDHWwithRecircViewModel>();
                            break;

                        default:
                            ConfigurationDiagram = null;
                            break;
                    }

                    // Only a layout that contains an entry for the selected profile builds
                    // configurations; otherwise the newly chosen diagram is kept without
                    // initialization.
                    if (result.ContainsKey(profile))
                    {
                        var items1 = result[profile];
                        var configurations = new List<ProfileViewModel<ValuesViewModel>>();

                        // The first value's attribute name becomes the global device profile.
                        var medium = items1.Values.FirstOrDefault();
                        if (medium != null)
                        {
                            clsGlobals.DeviceProfile = medium.AttributeName;
                        }

                        // Every value with a non-empty attribute name that resolves to a data
                        // field gets its own configuration view model, using that field's ID list,
                        // loaded before the next one is built.
                        foreach (var item in items1.Values)
                        {
                            if (!string.IsNullOrEmpty(item.AttributeName) && 
                                dataService.Database.GetDatafieldByName(item.AttributeName, out DataField temp))
                            {
                                var config = new ProfileConfigurationViewModel(dataService,
                                    factory,
                                    defaultStrategy,
                                    temp.cIDList,
                                    temp.cIDList)
                                {
                                    ProfilesLabel = temp.strNameOriginal,
                                    IsProfileContentVisible = false
                                };

                                configurations.Add(config);
                                config.Load().GetAwaiter().GetResult();
                            }
                        }
                        // Keeps attribute names that contain "FM" and differ from the value's
                        // `Name`. The match below is exact, so "FM1" or "FM2" selects the first
                        // medium set, while, for example, "FM3" alone falls through to the second
                        // set.
                        var mediumNames = items1.Values.Where(x => !string.IsNullOrEmpty(x.AttributeName) && x.AttributeName.Contains("FM") && !string.Equals(x.AttributeName, x.Name)).Select(x=>x.AttributeName);
                        if (mediumNames.Contains("FM1") || mediumNames.Contains("FM2"))
                        {
                            UpdateMediumMenu("Medium1");
                            UpdateMediumPercentageMenu("MediumPercent1");
                        }
                        else
                        {
                            UpdateMediumMenu("Medium2");
                            UpdateMediumPercentageMenu("MediumPercent2");
                        }

                        // Only a diagram implementing `IInitializeViewModel` receives the
                        // configurations; a null diagram skips this step.
                        if (ConfigurationDiagram is IInitializeViewModel initialize)
                        {
                            initialize.Initialize(configurations);
                        }
                    }
                }
                else
                {
                    if (ConfigurationDiagram is IDisposable valueToDispose)
                    {
                        valueToDispose.Dispose();
                    }
                    ConfigurationDiagram = null;
                }
            }
            // Cleared after the lock is released, so the busy state covers any wait for another
            // instance's update.
            UiServices.ClearBusyState();
            ActivityHandler(this, new ActivityArgs(false));
        }

        /// <summary>
        /// When the named data field is missing, nothing changes and the previous medium entry
        /// stays in the panel. The replacement runs synchronously through the application
        /// dispatcher.
        /// </summary>
        private void UpdateMediumMenu(string attributeName)
        {
            if (dataService.Database.GetDatafieldByName(attributeName, out DataField temp))
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (mediumConfig != null)
                    {
                        SidePanel.PanelContents.Remove(mediumConfig);
                    }

                    mediumConfig = new ProfileConfigurationViewModel(dataService,
                        factory,
                        mediumLayoutStrategy,
                        temp.cIDList,
                        temp.cIDList)
                    {
                        ProfilesLabel = "Medium",
                        IsProfileContentVisible = false
                    };

                    // The returned load task is not awaited, so the entry is added to the panel
                    // before loading completes.
                    mediumConfig.Load();
                    SidePanel.PanelContents.Add(mediumConfig);
                });
            }
        }

        /// <summary>
        /// Always replaces the percentage entry, without checking that the attribute exists. It
        /// passes a minimum of 0 and a further argument of 50.
        /// </summary>
        private void UpdateMediumPercentageMenu(string attributeName)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (mediumPercentConfig != null)
                {
                    SidePanel.PanelContents.Remove(mediumPercentConfig);
                }

                mediumPercentConfig = new ProfilePercentageViewModel(dataService, attributeName, min: 0, 50)
                {
                    ProfilesLabel = "Medium Percentage",
                    IsProfileContentVisible = false
                };

                mediumPercentConfig.Load();
                SidePanel.PanelContents.Add(mediumPercentConfig);
            });
        }
    }
}
