// Stand-in for Prism.Unity's PrismApplication (the Prism library is not served by the package registry here): only the members an application overrides or calls.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity
{
    /// <summary>
    /// Application base that starts the program the Prism way: on startup it creates the Unity
    /// container, registers the built-in services (IContainerProvider, IContainerRegistry,
    /// IEventAggregator, IRegionManager, IDialogService) and then the application's own types
    /// (RegisterTypes, where a later registration replaces a built-in one), creates the shell
    /// (CreateShell), attaches the region manager to it so its regions register, makes it the main
    /// window (InitializeShell) and finally calls OnInitialized, which shows it.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private UnityContainerExtension containerExtension;

        /// <summary>
        /// The container, available from RegisterTypes on.
        /// </summary>
        public IContainerProvider Container => containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        private void Initialize()
        {
            containerExtension = new UnityContainerExtension();
            RegisterRequiredTypes(containerExtension);
            RegisterTypes(containerExtension);

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, containerExtension.Resolve<IRegionManager>());
                InitializeShell(shell);
            }
        }

        private static void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
        }

        /// <summary>
        /// Registers the application's services, view models, views for navigation and dialogs.
        /// </summary>
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        /// <summary>
        /// Creates the main window; its regions are named with RegionManager.RegionName.
        /// </summary>
        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        /// <summary>
        /// Runs once everything is set up; shows the main window.
        /// </summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
