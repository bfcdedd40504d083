/*
 * An application command with an empty constructor. Its Execute ignores its parameters and returns
 * an already completed task, so awaiting it does nothing.
 */
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels;
using Prism.Events;
using System.Threading.Tasks;

namespace DiagnosticGui.Controller.Commands
{
    public class LoadCommand : IApplicationCommand
    {
        public LoadCommand()
        {
        }

        public Task Execute(params object[] parameters)
        {
            return Task.CompletedTask;
        }
    }
}
