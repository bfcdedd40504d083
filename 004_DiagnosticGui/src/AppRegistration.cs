using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Scripts;
using Diagnostic.Common.Scripts.Abstract;
using Diagnostic.Common.Services;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.Views;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Communication;
using DiagnosticGui.Constants;
using DiagnosticGui.Controller;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Factory;
using DiagnosticGui.ViewModels.Menu;
using DiagnosticGui.Views;
using OxyPlot;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace DiagnosticGui
{
    /// <summary>
    /// What the App registers in the container. RegisterServices names no WPF type, so it can run
    /// (and its services resolve) without a window; RegisterViews adds the services whose types
    /// carry WPF types, the views for navigation, under the name of their view model as
    /// RequestNavigate uses it, and the dialogs, under the name ShowDialog and Show use.
    /// </summary>
    public static class AppRegistration
    {
        public static void RegisterServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IAccessLevelService, AccessLevelService>();
            containerRegistry.RegisterSingleton<IResourceUtil, ResourceUtil>();
            containerRegistry.RegisterSingleton<ICryptoService, CryptoService>();
            containerRegistry.RegisterSingleton<IUserMessageService, UserMessageService>();
            containerRegistry.RegisterSingleton<IDemandLoaderServices, DemandLoaderService>();
            containerRegistry.RegisterSingleton<IDataManager, DataManager>();
            containerRegistry.RegisterSingleton<ILoaderServices, LoaderService>();

            // The data service is also the attribute list and data field provider that callers
            // cast it to.
            RegisterShared<DataService>(containerRegistry, typeof(IDataService), typeof(ICSVAttributeProvider), typeof(IDataFieldProvider));

            containerRegistry.RegisterSingleton<ICommunicationService, CommunicationService>();
            containerRegistry.RegisterSingleton<ICommunicationMonitor, USBDeviceMonitor>();

            // Device pages (network, BACnet, energy, SYS1000, alarms, events, totals, help): the
            // providers that the page view models take by interface, the pick item factory of the
            // profile menus and the help screen factory. Each view model gets its own provider
            // (not a singleton), since a provider holds the list it fills.
            containerRegistry.Register<IDataProvider<LabelTextInputViewModel>, PatternFilteredDataService>();
            containerRegistry.Register<IDataProvider<ViewModelBase>, NetworkDataService>();
            containerRegistry.RegisterSingleton<IFactory<IDataDisplay>, PickItemDisplayFactory>();
            containerRegistry.Register<IFactory<BindableBase>, HelpScreenDisplayFactory>();

            // Terminal: one-line commands and script files.
            containerRegistry.RegisterSingleton<IScriptProcessor<string>, ScriptProcessor>();
            containerRegistry.RegisterSingleton<IScriptProcessor<string[]>, FileScriptProcessor>();

            // Command-line automation: the communication service reports its errors to it, and
            // the App reads the program's arguments through it.
            containerRegistry.RegisterSingleton<ICommandLineService, CommandLineService>();
        }

        public static void RegisterViews(IContainerRegistry containerRegistry)
        {
            // One window service is the program's dialog service as well.
            RegisterShared<WindowService>(containerRegistry, typeof(IWindowService), typeof(IDialogService));

            // One application service is also the state notifier and the device communication
            // factory that callers cast it to.
            RegisterShared<ApplicationService>(containerRegistry, typeof(IApplicationService),
                typeof(IObserverNotifier<ApplicationStates>), typeof(IFactory<Task<IDeviceCommunication>>));

            containerRegistry.RegisterDialogWindow<DialogWindow>();

            // Data logging (DataLogViewModel) and streaming (StreamingViewModel): the record
            // operations and the two transfer controllers use the application service.
            containerRegistry.RegisterSingleton<IRecordOperationsService, RecordOperationsService>();
            containerRegistry.RegisterSingleton<ITransferController<DataLogViewModel>, DataLogTransferController>();
            containerRegistry.RegisterSingleton<ITransferController<StreamingViewModel>, StreamController>();
            containerRegistry.RegisterForNavigation<DataLogView, DataLogViewModel>(nameof(DataLogViewModel));
            containerRegistry.RegisterForNavigation<StreamingView, StreamingViewModel>(nameof(StreamingViewModel));

            containerRegistry.RegisterForNavigation<MainView, MainViewModel>(nameof(MainViewModel));
            containerRegistry.RegisterForNavigation<MainNavMenuView, MainNavMenuViewModel>(nameof(MainNavMenuViewModel));
            containerRegistry.RegisterForNavigation<LogView, LogViewModel>(nameof(LogViewModel));
            containerRegistry.RegisterForNavigation<StatusBarView, StatusBarViewModel>(nameof(StatusBarViewModel));

            // Firmware update page: the page and the controller that runs the update.
            containerRegistry.RegisterSingleton<ITransferController<FirmwareViewModel>, FirmwareUpdateController>();
            containerRegistry.RegisterForNavigation<FirmwarePublicView, FirmwareViewModel>(nameof(FirmwareViewModel));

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
            containerRegistry.RegisterDialog<LogWindowView, LogWindowViewModel>(nameof(LogWindowViewModel));
            containerRegistry.RegisterDialog<UserInputDialogView, UserInputDialogViewModel>(nameof(UserInputDialogViewModel));
            containerRegistry.RegisterDialog<UserInputDataDialogView, UserInputDataDialogViewModel>(nameof(UserInputDataDialogViewModel));

            // Terminal (in the tool bar) with its attribute suggestions, and the script editor.
            containerRegistry.Register<IFactory<AttributeViewModel>, AttributeViewModelFactory>();
            containerRegistry.RegisterForNavigation<TerminalView, TerminalViewModel>(nameof(TerminalViewModel));
            containerRegistry.RegisterDialog<DiagnosticEditorView, DiagnosticEditorViewModel>(nameof(DiagnosticEditorViewModel));

            // Update window (status bar): the firmware update service and its dialog, under the
            // name the status bar shows it by.
            containerRegistry.RegisterSingleton<IUpdateService, UpdateService>();
            containerRegistry.RegisterDialog<UpdateWindowView, UpdateWindowViewModel>("UpdateModeWindowViewModel");

            // Connect page, and its attribute list dialog.
            containerRegistry.RegisterForNavigation<ConnectView, ConnectViewModel>(nameof(ConnectViewModel));
            containerRegistry.RegisterDialog<AttributesItemsWindowView, AttributesItemsWindowViewModel>(nameof(AttributesItemsWindowViewModel));

            // Live pages: live zero (shown in the Live Raw data page), Live F4600 with its waveform,
            // Live raw, and the live plot window. One controller each: they poll from the
            // application's update tick or their own task.
            containerRegistry.RegisterSingleton<IFactory<PlotModel>, PlotModelFactory>();
            containerRegistry.RegisterSingleton<ITransferController<LiveViewModel>, LiveController>();
            containerRegistry.RegisterSingleton<ITransferController<LiveF4600ViewModel>, LiveF4600Controller>();
            containerRegistry.RegisterSingleton<ITransferController<LiveF4600DetailsViewModel>, LiveF4600WaveformController>();
            containerRegistry.RegisterSingleton<ITransferController<LiveRawViewModel>, LiveRawController>();
            containerRegistry.RegisterForNavigation<LiveView, LiveViewModel>(nameof(LiveViewModel));
            containerRegistry.RegisterForNavigation<LiveF4600View, LiveF4600ViewModel>(nameof(LiveF4600ViewModel));
            containerRegistry.RegisterForNavigation<LiveRawView, LiveRawViewModel>(nameof(LiveRawViewModel));
            containerRegistry.RegisterDialog<LivePlotView, LivePlotViewModel>(nameof(LivePlotViewModel));
            // Nav menu: the entries for the connected device type.
            containerRegistry.Register<IFactory<IEnumerable<NavItemViewModel>>, NavMenuItemFactory>();
            // Calibration and meter set-up pages: pipe configuration, aux input/output and elbow
            // correction (nav menu entries), field characterization and multipoint calibration
            // (both multipoint view models share MultipointView), each page with its controller.
            containerRegistry.RegisterSingleton<ITransferController<PipeConfigViewModel>, PipeConfigController>();
            containerRegistry.RegisterSingleton<ITransferController<ElbowCorrectionViewModel>, ElbowCorrectionController>();
            containerRegistry.RegisterSingleton<ITransferController<FieldCharacterizationViewModel>, FieldCharacterizationController>();
            containerRegistry.RegisterForNavigation<PipeConfigView, PipeConfigViewModel>(nameof(PipeConfigViewModel));
            containerRegistry.RegisterForNavigation<AuxInputOutputView, AuxInputOutputViewModel>(nameof(AuxInputOutputViewModel));
            containerRegistry.RegisterForNavigation<ElbowCorrectionView, ElbowCorrectionViewModel>(nameof(ElbowCorrectionViewModel));
            containerRegistry.RegisterForNavigation<FieldCharacterizationView, FieldCharacterizationViewModel>(nameof(FieldCharacterizationViewModel));
            containerRegistry.RegisterForNavigation<MultipointView, MultipointViewModel>(nameof(MultipointViewModel));
            containerRegistry.RegisterForNavigation<MultipointView, MultipointMPEViewModel>(nameof(MultipointMPEViewModel));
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
