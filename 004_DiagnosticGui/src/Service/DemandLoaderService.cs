using System;
using System.Threading.Tasks;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Services.Abstract;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Runs one loader when asked (the attribute database on connect), reporting activity while it
    /// loads.
    /// </summary>
    public class DemandLoaderService : IDemandLoaderServices
    {
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }

        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public async Task Load(ILoader loader, params object[] parameters)
        {
            ActivityHandler?.Invoke(this, new ActivityArgs(true, true));
            try
            {
                await loader.Load(parameters);
            }
            finally
            {
                ActivityHandler?.Invoke(this, new ActivityArgs(false));
            }
        }
    }
}
