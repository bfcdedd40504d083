/*
 * Forwards its two injected services to Sys1000FlowMeterViewModelBase and declares nothing else,
 * so all diagram behaviour lives there.
 */
using Diagnostic.Common.Services.Abstract;
using Prism.Ioc;

namespace DiagnosticGui.ViewModels.Diagrams
{
    public class Sys1000CWEnergySystemViewModel : DiagnosticGui.ViewModels.Abstract.Sys1000FlowMeterViewModelBase
    {
        public Sys1000CWEnergySystemViewModel(IContainerProvider containerProvider, IDataService dataService) : base(containerProvider, dataService)
        {
        }
    }
}
