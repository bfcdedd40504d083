using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.Views;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;

namespace DiagnosticGui
{
    /// <summary>
    /// The program's start, in the order of ProgramAction: startup (registration), main window,
    /// user interface ready (the regions are filled), command line, user login and device
    /// connection (started from the Connect page).
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            LogProgramAction(ProgramAction.STARTUP);

            ContainerWrapper.ContainerRegistry = containerRegistry;
            ContainerWrapper.Container = Container;

            AppRegistration.RegisterServices(containerRegistry);
            AppRegistration.RegisterViews(containerRegistry);
        }

        protected override Window CreateShell()
        {
            LogProgramAction(ProgramAction.LOADING_MAIN_WINDOW);
            return Container.Resolve<MainWindow>();
        }

        protected override void OnInitialized()
        {
            // Added after the window's own Loaded handler, which shows the main view.
            MainWindow.Loaded += OnShellLoaded;
            base.OnInitialized();
        }

        private void OnShellLoaded(object sender, RoutedEventArgs e)
        {
            MainWindow.Loaded -= OnShellLoaded;
            // The main view's regions exist once it has been shown in Regions.Main and the
            // window has settled.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(OnUserInterfaceReady));
        }

        private void OnUserInterfaceReady()
        {
            var regionManager = Container.Resolve<IRegionManager>();
            regionManager.RequestNavigate(Regions.LOG, new Uri("LogViewModel", UriKind.Relative));
            regionManager.RequestNavigate(Regions.STATUS_BAR, new Uri("StatusBarViewModel", UriKind.Relative));
            // Terminal: in the tool bar; scripts reach the device through the data service.
            regionManager.RequestNavigate(Regions.TOOL_BAR, new Uri("TerminalViewModel", UriKind.Relative));
            Diagnostic.Scripts.Device.DataService = Container.Resolve<IDataService>();
            Container.Resolve<IResourceUtil>().IndicateReady();
            LogProgramAction(ProgramAction.USER_INTERFACE_READY);

            LogProgramAction(ProgramAction.PARSING_FOR_COMMAND_LINE);
            string[] arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (arguments.Length > 0)
            {
                LogFile.LogInfo(nameof(App), "Command line: " + string.Join(" ", arguments));
            }

            // Command-line automation: the arguments are read here; unknown ones end the program,
            // and a loaded command runs once the user has logged in, from the device connection on.
            var commandLine = (CommandLineService)Container.Resolve<ICommandLineService>();
            commandLine.ParseArguments(arguments);
            if (commandLine.ExportState == CommandLineState.COMPLETE_ERROR_EXIT_NOW)
            {
                Shutdown((int)commandLine.ExitCode);
                return;
            }

            LogProgramAction(ProgramAction.USER_LOGIN);
            Login();

            LogProgramAction(ProgramAction.DEVICE_CONNECTION);
            // The nav menu (Connect page first) comes after the login, so it shows the level logged in.
            regionManager.RequestNavigate(Regions.MAIN_NAV, new Uri("MainNavMenuViewModel", UriKind.Relative));

            // Command-line automation
            if (commandLine.IsLoaded)
            {
                RunCommandLine(commandLine, arguments);
            }
        }

        // Command-line automation: the run shows its states in the automation status window and
        // ends the program with its exit code.
        private async void RunCommandLine(CommandLineService commandLine, string[] arguments)
        {
            var window = new winAutomatedStatus();
            commandLine.OnStateStatus = (state, status) => Dispatcher.Invoke(() => ShowStateStatus(window, state, status));
            commandLine.OnStatus = (function, status) => Dispatcher.Invoke(() => window.SetStatus(function, status));
            commandLine.OnError = (function, error) => Dispatcher.Invoke(() => window.SetError(function, error));
            commandLine.IsErrorAcknowledged = () => Dispatcher.Invoke(() => window.ErrorAcknowledged);
            window.ConfigureProperties(string.Join(" ", arguments), commandLine.Source, commandLine.Results, commandLine.Command);
            window.Show();
            window.ResetSequenceAndAllIndicators();

            // The saved connection details, as the Connect page loads them; the run connects with them.
            await Container.Resolve<IApplicationService>().LoadDetailsAsync();
            var exitCode = await commandLine.Run(Container.Resolve<ICommunicationService>(), Container.Resolve<IDataService>(),
                Container.Resolve<IRecordOperationsService>(), CancellationToken.None);
            if (commandLine.ExportState == CommandLineState.END_PROGRAM)
            {
                Shutdown((int)exitCode);
            }
            else
            {
                window.DoReset();
            }
        }

        // Command-line automation: a state's status as the automation status window shows it.
        private static void ShowStateStatus(winAutomatedStatus window, CommandLineState state, CommandLineStateStatus status)
        {
            switch (status)
            {
                case CommandLineStateStatus.PROCESSING:
                    window.SetThisStateInProcess(state);
                    break;
                case CommandLineStateStatus.VALID:
                    window.FinishThisStateValid(state);
                    break;
                case CommandLineStateStatus.SKIPPED:
                    window.FinishThisStateSkipped(state);
                    break;
                case CommandLineStateStatus.ERROR:
                    window.FinishThisStateInvalid(state);
                    break;
            }
        }

        /// <summary>
        /// The Login dialog; the access level changes only when the credentials are accepted.
        /// </summary>
        private void Login()
        {
            var accessLevelService = Container.Resolve<IAccessLevelService>();
            UserInterfaceAccessLevel foundAccessLevel = accessLevelService.CurrentAccess;

            if (Diagnostic.Common.clsConfig.PromptForUserCredentials(Container.Resolve<IWindowService>(), ProgramAction.USER_LOGIN,
                    accessLevelService.CurrentAccess, ref foundAccessLevel))
            {
                accessLevelService.ChangeAccessLevel(foundAccessLevel);
            }
        }

        private static void LogProgramAction(ProgramAction action)
        {
            LogFile.LogInfo(nameof(App), action.ToString());
        }
    }
}
