/*
 * Drives the side navigation menu. It fills a list of items from a factory, navigates the content
 * region to the page the selected item targets, and tracks the selected item and current page so
 * that re-selecting the shown page does not navigate again. The menu is rebuilt when a device type
 * is detected, and the data service gets a callback that jumps to the connect page. Clicking the
 * user area runs a credential prompt that can change the access level, recolours the brush,
 * switches factory mode on or off, and exports the step as a device event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Events;
using DiagnosticGui.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    public class MainNavMenuViewModel : RegionViewModelBase
    {
        public MainNavMenuViewModel(IRegionManager regionManager, 
            IEventAggregator eventAggregator,
            IWindowService windowService,
            IAccessLevelService accessLevelService, 
            IResourceUtil resourceUtil,
            IDataService dataService, 
            ICommunicationService communicationService,
            IFactory<IEnumerable<NavItemViewModel>> menuItemsFactory)
        {
            isNavEnabled = true;

            this.regionManager = regionManager;
            this.windowService = windowService;
            this.accessLevelService = accessLevelService;
            this.dataService = dataService;
            this.communicationService = communicationService;
            this.menuItemsFactory = menuItemsFactory;

            KeepAlive = true;
            MenuItems = new ObservableCollection<NavItemViewModel>();
            ToggleMenuCommand = new AsyncCommand(OnToggleMenu, this);
            ItemSelectedCommand = new DelegateCommand<NavItemViewModel>(OnItemSelected);
            UserClickCommand = new DelegateCommand(OnUserClick);

            // Fills MenuItems before any command can run; DefaultItems reads MenuItems[0], so the
            // factory must yield at least one item here.
            DefaultItems();

            LoadCommand = new DelegateCommand(OnNavMenuLoaded);

            // A new brush is built from the resource's colour, so that later assignments to
            // Brush.Color change only this menu's brush and leave the shared PrimaryHueMidBrush
            // resource unchanged.
            Brush = new SolidColorBrush(resourceUtil.FindResource<SolidColorBrush>("PrimaryHueMidBrush").Color);

            UserInterfaceAccessLevel currentAccess = accessLevelService.CurrentAccess;
            User = currentAccess.ToString();

            // Lets the data service send the user back to the connect page through RedirectAction.
            dataService.RedirectAction = RedirectAction;

            // Each detected device type replaces the menu with the items the factory returns for
            // that type.
            eventAggregator.GetEvent<DeviceDetectedEvent>().Subscribe(OnDeviceDetected);
        }

        public ObservableCollection<NavItemViewModel> MenuItems { get; }
        public ICommand ToggleMenuCommand { get; }
        public ICommand ItemSelectedCommand { get; }
        public ICommand UserClickCommand { get; }

        public bool IsExtendedMenu
        {
            get => isExtendedMenu;
            set => SetProperty(ref isExtendedMenu, value);
        }

        public SolidColorBrush Brush
        {
            get => brush;
            set => SetProperty(ref brush, value);
        }
        
        public string User
        {
            get => user;
            set => SetProperty(ref user, value);
        }
        
        public ICommand LoadCommand { get; }

        #region Private Members

        private void OnUserClick()
        {
            string newPath, currentMethodName = MethodBase.GetCurrentMethod().Name;
            UserInterfaceAccessLevel initialUserIndex, foundUserIndex = default;

            try
            {
                DeviceEvents.UpdateLogStartLocation(currentMethodName, DeviceOperation.ACCESS_LEVEL);

                // Kept for comparison after the prompt; it decides both the banner and whether
                // factory mode must be switched off.
                initialUserIndex = accessLevelService.CurrentAccess;
                // When the prompt returns true, foundUserIndex holds the level that matches the
                // credentials; the level is changed only if it differs, so a false result or the
                // same level leaves it unchanged.
                if (clsConfig.PromptForUserCredentials(windowService, ProgramAction.USER_LOGIN,
                    accessLevelService.CurrentAccess, ref foundUserIndex))
                {
                    if (accessLevelService.CurrentAccess != foundUserIndex)
                    {
                        LogFile.LogWarning(currentMethodName, $"{ProgramAction.USER_LOGIN}, " +
                            $"Changing User Context; Old: {accessLevelService.CurrentAccess}, New: {foundUserIndex}");
                        accessLevelService.ChangeAccessLevel(foundUserIndex);
                    }
                }

                Brush.Color = clsConfig.GetColorForUser(accessLevelService.CurrentAccess);
                if (accessLevelService.CurrentAccess != initialUserIndex)
                {
                    LogFile.LogWarning(new string('=', 70));
                    LogFile.LogWarning(" ");
                    LogFile.LogWarning("New AccessLevel: " + accessLevelService.CurrentAccess);
                    LogFile.LogWarning(" ");
                    LogFile.LogWarning(new string('=', 70));
                    LogFile.LogWarning(" ");
                }

                // Entering FACTORY turns factory mode on for the connected device and database,
                // and leaving FACTORY (initial level FACTORY, new level anything else) turns it
                // off; staying outside FACTORY does neither.
                if (accessLevelService.CurrentAccess == UserInterfaceAccessLevel.FACTORY)
                {
                    if (clsConfig.DetectAndSetFactoryPassword(true, ProgramAction.USER_LOGIN, accessLevelService.CurrentAccess,
                                    communicationService.Communication, dataService.Database, out newPath) == false)
                    {
                        // newPath carries the error text; a false result with empty text is not
                        // logged.
                        if (newPath.Length > 0)
                        {
                            LogFile.LogWarning(currentMethodName, $"Error Setting Factory Mode ON: {newPath}");
                        }
                    }

                }
                else
                {
                    if (accessLevelService.CurrentAccess != UserInterfaceAccessLevel.FACTORY &&
                        initialUserIndex == UserInterfaceAccessLevel.FACTORY)
                    {
                        if (clsConfig.DetectAndSetFactoryPassword(false, ProgramAction.USER_LOGIN,
                                        accessLevelService.CurrentAccess, communicationService.Communication,
                                        dataService.Database, out newPath) == false)
                        {
                            if (newPath.Length > 0)
                            {
                                LogFile.LogWarning(currentMethodName, $"Error Setting Factory Mode OFF: {newPath}");
                            }
                        }
                    }
                }

                DeviceEvents.ExportDeviceEvent(currentMethodName, DeviceOperation.ACCESS_LEVEL,
                                                    clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber,
                                                    clsGlobals.DeviceEventStartLogLocation,
                                                    LogFile.LogFileCurrentLength());
                User = accessLevelService.CurrentAccess.ToString();
            }

            catch (Exception ex)
            {
                string outputMessage = "Unable to Process Function to Generate Attribute Database Analysis Report File";
                LogFile.LogError(currentMethodName, outputMessage, ex, false);
            }
        }

        private void OnItemSelected(NavItemViewModel item)
        {
            // While navigation is disabled, every selection is ignored, including the startup pass
            // in OnNavMenuLoaded.
            if (!isNavEnabled)
            {
                return;
            }
            
            if (item != null)
            {
                if (lastItem != null)
                {
                    lastItem.IsSelected = false;
                }

                // Navigates only when the target differs from currentPage; selecting the item of
                // the page already shown just moves the highlight. The target type's Name serves
                // as the relative view URI.
                if (currentPage != item.Target)
                {
                    currentPage = item.Target;
                    
                    // Invoke runs the region navigation on the application's UI thread, whichever
                    // thread the selection arrives on.
                    Application.Current.Dispatcher.Invoke(()=>
                    {
                        regionManager.RequestNavigate("Regions.MainNavContent", new Uri(item.Target.Name, UriKind.Relative));
                    });
                }
                
                lastItem = item;
                lastItem.IsSelected = true;
            }
        }

        private Task OnToggleMenu()
        {
            IsExtendedMenu = !IsExtendedMenu;
            return Task.CompletedTask;
        }

        private void OnNavMenuLoaded()
        {
            // With InitializeViews set, each item is selected once, so every target page is
            // navigated to before normal use. With items A, B and C, this navigates to A, B and C;
            // the final call then selects A, which navigates again because currentPage is C. An
            // empty menu gives null, which OnItemSelected ignores.
            clsConfig.InitializeViews = true;

            foreach (NavItemViewModel item in MenuItems)
            {
                OnItemSelected(item);
            }
            
            clsConfig.InitializeViews = false;

            OnItemSelected(MenuItems.FirstOrDefault());
            Brush.Color = clsConfig.GetColorForUser(accessLevelService.CurrentAccess);
            User = accessLevelService.CurrentAccess.ToString();
        }

        private void DefaultItems()
        {
            MenuItems.Clear();
            foreach (NavItemViewModel item in menuItemsFactory.GetInstance())
            {
                MenuItems.Add(item);
            }

            lastItem = MenuItems[0];
        }
        private void OnDeviceDetected(DeviceTypeDetectedArgs args)
        {
            // The detected type is the factory's single argument. The items are built before the
            // dispatcher call, and only the collection update runs on it; with no running
            // Application the update is skipped.
            IEnumerable<NavItemViewModel> items = menuItemsFactory.GetInstance(new object[] {args.Type}); 
            
            Application.Current?.Dispatcher.Invoke(() =>
            {
                MenuItems.Clear();
                foreach (NavItemViewModel item in items)
                {
                    MenuItems.Add(item);
                }

                // currentPage is left as it was, so a new item targeting the page already shown
                // will not navigate again.
                lastItem = MenuItems[0];
            });
        }

        private void RedirectAction()
        {
            // Navigates only when the menu has an item targeting ConnectViewModel and that page is
            // not already shown; otherwise nothing happens.
            Type pageType = typeof(ConnectViewModel);
            NavItemViewModel viewModel = MenuItems.FirstOrDefault(x => x.Target == pageType);

            if (!(this.currentPage == pageType) && viewModel != null)
            {
                OnItemSelected(viewModel);
            }
        }
        
        private readonly IRegionManager regionManager;
        private readonly IWindowService windowService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IDataService dataService;
        private readonly ICommunicationService communicationService;
        private readonly IFactory<IEnumerable<NavItemViewModel>> menuItemsFactory;
        private bool isExtendedMenu;
        private SolidColorBrush brush;
        private string user;
        private NavItemViewModel lastItem;
        private bool isNavEnabled;
        /// <summary>
        /// Type of the page last navigated to, or null before the first navigation; compared by
        /// OnItemSelected and RedirectAction.
        /// </summary>
        private Type currentPage;

        #endregion
    }
}
