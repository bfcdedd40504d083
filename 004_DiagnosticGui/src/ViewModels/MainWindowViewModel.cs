/*
 * Backs the main window. Once the window has loaded, it navigates the main region to
 * MainViewModel. It also toggles the user popup and passes window state changes, lost focus and
 * moves on to the application service for other parts to react to.
 */
using System;
using System.Windows;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Service.Abstract;
using Prism.Commands;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    public class MainWindowViewModel : WindowViewModelBase
    {
        public MainWindowViewModel(IRegionManager regionManager, IApplicationService applicationService)
        {
            this.applicationService = applicationService;
            
            UserPopupCommand = new DelegateCommand(() =>
            {
                IsUserPopupOpen = !IsUserPopupOpen;
            });
            
            LoadedCommand = new DelegateCommand(()=>
            {
                // Navigation into Regions.Main is requested only from this command, not in the
                // constructor.
                regionManager.RequestNavigate("Regions.Main", new Uri("MainViewModel", UriKind.Relative));
            });

            StateChangedCommand = new DelegateCommand(OnStateChanged);
            LostFocusCommand = new DelegateCommand<RoutedEventArgs>(OnLostFocus);
            LocationChangedCommand = new DelegateCommand<EventArgs>(OnLocationChanged);
        }

        private void OnLocationChanged(EventArgs e)
        {
            // Each forwarding handler passes this view model as the sender and does nothing when
            // no handler is attached.
            applicationService.LocationChanged?.Invoke(this, e);
        }

        private void OnLostFocus(RoutedEventArgs e)
        {
            applicationService.LostFocus?.Invoke(this, e);
        }

        private void OnStateChanged()
        {
            // The state is stored on the service before the event is raised, so handlers that read
            // applicationService.WindowState see the new value; WindowState here must already hold
            // the window's state when this command runs.
            applicationService.WindowState = WindowState;
            applicationService.MainWindowStateChanged?.Invoke(this, WindowState);
        }

        public WindowState WindowState
        {
            get => windowState;
            set => SetProperty(ref windowState, value);
        }
        
        public bool IsUserPopupOpen
        {
            get => isUserPopupOpen;
            set => SetProperty(ref isUserPopupOpen, value);
        }

        public System.Windows.Input.ICommand UserPopupCommand { get; }
        public System.Windows.Input.ICommand LoadedCommand { get; }
        public System.Windows.Input.ICommand StateChangedCommand { get; }
        public System.Windows.Input.ICommand LostFocusCommand { get; }
        public System.Windows.Input.ICommand LocationChangedCommand { get; }
        
        #region Private Members

        private WindowState windowState;
        private bool isUserPopupOpen;
        private readonly IApplicationService applicationService;

        #endregion
    }
}
