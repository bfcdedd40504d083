// Stand-in for ReactiveUI's RxApp schedulers: ReactiveUI 26, the version the registry serves, no
// longer has RxApp, and its RxSchedulers are not System.Reactive schedulers. Only the members this
// program calls.
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;

namespace ReactiveUI
{
    public static class RxApp
    {
        private static IScheduler mainThreadScheduler;

        /// <summary>
        /// Runs work on the WPF dispatcher of the application; without an application (no UI
        /// thread) work runs on the current thread.
        /// </summary>
        public static IScheduler MainThreadScheduler
        {
            get
            {
                if (mainThreadScheduler == null)
                {
                    Dispatcher dispatcher = Application.Current?.Dispatcher;
                    if (dispatcher == null)
                    {
                        return CurrentThreadScheduler.Instance;
                    }

                    mainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(dispatcher));
                }

                return mainThreadScheduler;
            }
        }

        /// <summary>
        /// Runs work on the task pool.
        /// </summary>
        public static IScheduler TaskpoolScheduler => TaskPoolScheduler.Default;
    }
}
