/*
 * Runs every ILoader registered in the container, highest Priority first, on a background task. It
 * reports activity through ActivityHandler, with true before the first loader and false after the
 * last, and reports progress after each loader. Start launches a load only when no token source
 * exists. Stop cancels, reports false, disposes the source and clears it, so that Start can run
 * again.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Prism.Ioc;
using Prism.Unity;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace DiagnosticGui.Service
{
   public class LoaderService : ILoaderServices, IActivityNotifier
   {
      private readonly IEnumerable<ILoader> loaders;
      private CancellationTokenSource tokenSource;

      public EventHandler<ActivityArgs> ActivityHandler { get; set; }

      public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

      public Action<IActivityNotifier> OnDisposeAction { get; set; }

      public LoaderService(IContainerProvider containerProvider)
      {
         // The query is deferred, so ResolveAll and the ordering run again each time Count or
         // foreach enumerates it.
         this.loaders = containerProvider.GetContainer().ResolveAll(typeof(ILoader)).Select(x => (ILoader)x).OrderByDescending(x => x.Priority);
      }

      public void Start()
      {
         if (this.tokenSource == null)
         {
            this.tokenSource = new CancellationTokenSource();
            // OnLoad is async void, so this task finishes at OnLoad's first await, not when
            // loading ends. The token only keeps the task from starting; OnLoad never reads it.
            Task.Factory.StartNew(this.OnLoad, this.tokenSource.Token);
         }
      }

      public void Stop()
      {
         // Requires a prior Start without an intervening Stop, because tokenSource is null
         // otherwise.
         this.tokenSource.Cancel();
         this.ActivityHandler?.Invoke(this, new ActivityArgs(false));
         this.tokenSource.Dispose();
         this.tokenSource = null;
      }

      private async void OnLoad()
      {
         var index = 1;
         var count = this.loaders.Count() + 1;

         this.ActivityHandler?.Invoke(this, new ActivityArgs(true));
         try
         {
            foreach (var loader in this.loaders)
            {
               await loader.Load();
               // count / index is integer division. With 3 loaders count is 4, and the values sent
               // are 4, 2 and 1.
               this.ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs($"Loading {loader.GetType().Name}", count / index, null));
               index++;
            }
         }
         catch (Exception ex)
         {
            // An async void method must not let a failed load escape: it would end the process.
            LogFile.LogError(nameof(this.OnLoad), ex.Message, ex);
         }
         // This runs after a logged failure too, so listeners always see activity end.
         this.ActivityHandler?.Invoke(this, new ActivityArgs(false));
      }
   }
}
