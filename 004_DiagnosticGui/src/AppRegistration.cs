using System;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Views;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Factory;
using DiagnosticGui.ViewModels.Menu;
using DiagnosticGui.Views;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace DiagnosticGui
{
    /// <summary>
    /// What the App registers in the container: the services first (they name no WPF type, so
    /// they can be registered and resolved without a window), then the services that show windows,
    /// the views for navigation,
    /// under the name of their view model as RequestNavigate uses it, and the dialogs, under the
    /// name ShowDialog and Show use.
    /// </summary>
    public static class AppRegistration
    {
        public static void RegisterServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IAccessLevelService, AccessLevelService>();
            containerRegistry.RegisterSingleton<IDemandLoaderServices, DemandLoaderService>();
            containerRegistry.RegisterSingleton<IDataManager, DataManager>();

            // Device pages (network, BACnet, energy, SYS1000, alarms, events, totals, help): the
            // providers that the page view models take by interface, and the factories they use.
            // Each view model gets its own provider (not a singleton), since a provider holds the
            // list it fills.
            containerRegistry.Register<IDataProvider<LabelTextInputViewModel>, PatternFilteredDataService>();
            containerRegistry.Register<IDataProvider<ViewModelBase>, NetworkDataService>();
            containerRegistry.Register<IFactory<IDataDisplay>, PickItemDisplayFactory>();
            containerRegistry.Register<IFactory<BindableBase>, HelpScreenDisplayFactory>();
        }

        public static void RegisterViews(IContainerRegistry containerRegistry)
        {
            // The services that show windows. One window service is the program's dialog service
            // as well.
            RegisterShared<WindowService>(containerRegistry, typeof(IWindowService), typeof(IDialogService));

            containerRegistry.RegisterDialogWindow<DialogWindow>();

            containerRegistry.RegisterForNavigation<StatusBarView, StatusBarViewModel>(nameof(StatusBarViewModel));

            // Device pages, under the view-model names the nav menu navigates to.
            containerRegistry.RegisterForNavigation<NetworkView, NetworkViewModel>(nameof(NetworkViewModel));
            containerRegistry.RegisterForNavigation<BACNetObjectView, BACNetObjectViewModel>(nameof(BACNetObjectViewModel));
            containerRegistry.RegisterForNavigation<EnergyView, EnergyViewModel>(nameof(EnergyViewModel));
            containerRegistry.RegisterForNavigation<Sys1000EnergyView, Sys1000EnergyViewModel>(nameof(Sys1000EnergyViewModel));
            containerRegistry.RegisterForNavigation<Sys1000AnalogDataView, Sys1000AnalogDataViewModel>(nameof(Sys1000AnalogDataViewModel));
            containerRegistry.RegisterForNavigation<Sys1000ConfigView, Sys1000ConfigViewModel>(nameof(Sys1000ConfigViewModel));
            containerRegistry.RegisterForNavigation<AlarmWarningView, AlarmWarningViewModel>(nameof(AlarmWarningViewModel));
            containerRegistry.RegisterForNavigation<EventLogView, EventLogViewModel>(nameof(EventLogViewModel));
            containerRegistry.RegisterForNavigation<TotalsView, TotalsViewModel>(nameof(TotalsViewModel));
            containerRegistry.RegisterForNavigation<HelpView, HelpViewModel>(nameof(HelpViewModel));

            containerRegistry.RegisterDialog<LoginView, LoginViewModel>(nameof(LoginViewModel));
            containerRegistry.RegisterDialog<AboutWindowView, AboutWindowViewModel>(nameof(AboutWindowViewModel));
            containerRegistry.RegisterDialog<UserInputDialogView, UserInputDialogViewModel>(nameof(UserInputDialogViewModel));
            containerRegistry.RegisterDialog<UserInputDataDialogView, UserInputDataDialogViewModel>(nameof(UserInputDataDialogViewModel));
        }

        /// <summary>
        /// One instance of the implementation serves every service type given: the
        /// implementation is the singleton, and each service type maps onto it.
        /// </summary>
        private static void RegisterShared<TImplementation>(IContainerRegistry containerRegistry, params Type[] services)
        {
            containerRegistry.RegisterSingleton(typeof(TImplementation), typeof(TImplementation));
            foreach (Type service in services)
            {
                containerRegistry.Register(service, typeof(TImplementation));
            }
        }
    }
}
