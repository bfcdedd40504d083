/*
 * Shows the connection status as a coloured brush and a label, updated whenever the application
 * service notifies a new ApplicationStates value. Key and mouse presses from the view are
 * forwarded to the application service's handlers.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Diagnostic.Common.Command;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;

namespace DiagnosticGui.ViewModels
{
    public class MainViewModel : NavigationViewModelBase, INotified<ApplicationStates>
    {
        public MainViewModel(IApplicationService applicationService)
        {
            brush = new SolidColorBrush(Colors.OrangeRed);
            label = "Disconnected";
            
            this.applicationService = applicationService;
            // The service is cast to its notifier interface, so the object passed in must also
            // implement IObserverNotifier<ApplicationStates>, or construction throws
            // InvalidCastException.
            observerNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
            
            KeyDownCommand = new AsyncCommand<KeyEventArgs>(OnKeyDown, this);
            MouseDownCommand = new AsyncCommand<MouseButtonEventArgs>(OnMouseDown, this);

            observerNotifier.Subscribe(this);
        }

        public ICommand KeyDownCommand { get; }
        public ICommand MouseDownCommand { get; }

        public SolidColorBrush Brush
        {
            get => brush;
            set => SetProperty(ref brush, value);
        }
        
        public string Label
        {
            get => label;
            set => SetProperty(ref label, value);
        }

        #region Private Members

        private Task OnMouseDown(MouseButtonEventArgs arg)
        {
            // The handler runs inside a task from Task.Factory.StartNew rather than inline, and
            // the returned task completes when the handler returns.
            return Task.Factory.StartNew(() =>
            {
                applicationService.OnMouseDown?.Invoke(arg.Source, arg);
            });
        }

        private Task OnKeyDown(KeyEventArgs arg)
        {
            return Task.Factory.StartNew(() =>
            {
                applicationService.OnKeyDown?.Invoke(arg.Source, arg);
            });
        }

        public void Update(ApplicationStates state)
        {
            // The change goes through the UI dispatcher whichever thread calls Update. CONNECTED
            // gives a green-yellow brush and the label Connected; any other state gives orange-red
            // and Disconnected.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (state == ApplicationStates.CONNECTED)
                {
                    // The existing brush's Color is changed instead of assigning Brush, so
                    // bindings keep the same brush instance and see the new colour through it.
                    brush.Color = Colors.GreenYellow;
                    Label = "Connected";
                }
                else
                {
                    brush.Color = Colors.OrangeRed;
                    Label = "Disconnected";
                }
            });
        }

        private readonly IApplicationService applicationService;
        private readonly IObserverNotifier<ApplicationStates> observerNotifier;
        private SolidColorBrush brush;
        private string label;

        #endregion
    }
}
