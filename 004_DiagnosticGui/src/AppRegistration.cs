using System;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Views;
using DiagnosticGui.Controller;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Factory;
using DiagnosticGui.Views;
using Prism.Ioc;
using OxyPlot;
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
        }

        public static void RegisterViews(IContainerRegistry containerRegistry)
        {
            // The services that show windows. One window service is the program's dialog service
            // as well.
            RegisterShared<WindowService>(containerRegistry, typeof(IWindowService), typeof(IDialogService));

            containerRegistry.RegisterDialogWindow<DialogWindow>();

            containerRegistry.RegisterForNavigation<StatusBarView, StatusBarViewModel>(nameof(StatusBarViewModel));

            containerRegistry.RegisterDialog<LoginView, LoginViewModel>(nameof(LoginViewModel));
            containerRegistry.RegisterDialog<AboutWindowView, AboutWindowViewModel>(nameof(AboutWindowViewModel));
            containerRegistry.RegisterDialog<UserInputDialogView, UserInputDialogViewModel>(nameof(UserInputDialogViewModel));
            containerRegistry.RegisterDialog<UserInputDataDialogView, UserInputDataDialogViewModel>(nameof(UserInputDataDialogViewModel));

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
