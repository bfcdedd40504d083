/*
 * Processes a script input asynchronously and returns a success flag; it exposes IsActive, a Stop
 * call and an update handler, alongside activity notifications.
 */
using System;
using System.Threading.Tasks;

using Diagnostic.Common.Handler;

namespace Diagnostic.Common.Scripts.Abstract
{
    public interface IScriptProcessor<TInput> : IActivityNotifier
    {
        EventHandler<ScriptProcessorEventArgs> UpdateEventHandler { get; set; }

        bool IsActive { get; }

        Task<bool> ProcessInput(TInput input);

        void Stop();
    }
}
