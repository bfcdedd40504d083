/*
 * An application command that takes an event aggregator but does not keep it. Its async Execute
 * ignores its parameters and completes at once.
 */
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Logging;
using DiagnosticGui.Events;
using Prism.Events;
using System.Threading.Tasks;

namespace DiagnosticGui.Controller.Commands
{
    public class ToggleUserActionCommand : IApplicationCommand
    {
        public ToggleUserActionCommand(IEventAggregator eventAggregator)
        {
        }

        public async Task Execute(params object[] parameters)
        {
            
        }
    }
}
