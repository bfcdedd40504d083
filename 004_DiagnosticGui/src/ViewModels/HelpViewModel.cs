using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common;
using Diagnostic.Common.Factory;
using Diagnostic.Common.ViewModels;
using Prism.Mvvm;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// The device help page: shows the help screen that the help screen factory gives for the
    /// connected device type (nothing when it has none).
    /// </summary>
    public class HelpViewModel : NavigationViewModelBase
    {
        private readonly IFactory<BindableBase> helpScreenFactory;
        private BindableBase helpScreen;

        public BindableBase HelpScreen
        {
            get => helpScreen;
            set => SetProperty(ref helpScreen, value);
        }

        public HelpViewModel(IFactory<BindableBase> helpScreenFactory)
        {
            this.helpScreenFactory = helpScreenFactory;
        }

        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            HelpScreen = helpScreenFactory.GetInstance(clsGlobals.DeviceType);
            return base.OnNavigated(context, token);
        }
    }
}
