/*
 * A navigable category view that rereads its categories' values on a background worker while it is
 * shown. Navigating to it subscribes to application-state changes, reports indeterminate activity,
 * loads through the base and then starts the worker unless navigation was cancelled. Navigating
 * away unsubscribes, cancels the worker and ends the activity, and a DISCONNECTED state also
 * cancels it. Each loop does one full pass over every value, then ten passes that read only values
 * whose input is set and is not "0".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DiagnosticGui.ViewModels.Abstract;
using Serilog;
using System.Windows.Controls;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Loading;
using Diagnostic.Common.ViewModels.Abstract;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Events;
using DiagnosticGui.Service.Abstract;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Menu
{
    public abstract class PoolingFilteredViewModel<TCategoryViewModel> : NavCategoryViewModel<TCategoryViewModel>, INotified<ApplicationStates>, IActivityNotifier
        where TCategoryViewModel : ILoader, IDataViewModel
    {
        /// <summary>
        /// Supports cancellation only. Stop requests it, and the loop checks CancellationPending
        /// between values and between categories, so a read already under way finishes first.
        /// </summary>
        protected readonly BackgroundWorker PoolingWorker;

        /// <summary>
        /// The sleep before each pass; at the default one second, the first reads begin about a
        /// second after Start.
        /// </summary>
        protected TimeSpan Interval = TimeSpan.FromSeconds(1);

        protected readonly IEventAggregator EventAggregator;

        /// <summary>
        /// Taken from the application service cast to IObserverNotifier&lt;ApplicationStates&gt;.
        /// OnNavigated and OnNavigatedFrom call it without a null check, so the service must
        /// implement that interface.
        /// </summary>
        private IObserverNotifier<ApplicationStates> applicationObserver;

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }

        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        /// <summary>
        /// Stays true after Stop until the loop sees the cancellation and DoWork returns.
        /// </summary>
        public bool IsActive => PoolingWorker.IsBusy;

        protected override string CategoryName => "Column";

        protected PoolingFilteredViewModel(IContainerProvider container, IDataService dataService, IEventAggregator eventAggregator) : base(container, dataService)
        {
            EventAggregator = eventAggregator;
            PoolingWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };

            PoolingWorker.DoWork += PoolingWorkerOnDoWork;

            // Publishes this notifier through the event aggregator while it is still being
            // constructed, before derived constructors have run.
            EventAggregator.GetEvent<ActivityNotifierEvent>().Publish(this);


            applicationObserver = Container.Resolve<IApplicationService>() as IObserverNotifier<ApplicationStates>;

        }

        public void Update(ApplicationStates state)
        {
            if (state == ApplicationStates.DISCONNECTED)
            {
                Stop();
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the instance is collected, and passes it to
        /// OnDisposeAction if one is set.
        /// </summary>
        ~PoolingFilteredViewModel()
        {
            OnDisposeAction?.Invoke(this);
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            applicationObserver.Subscribe(this);
            // ActivityHandler is called without a null check, so it must be assigned before the
            // first navigation.
            ActivityHandler(this, new ActivityArgs(true) { IsIndeterminate = true });

            await base.OnNavigated(context, token);

            // A cancelled navigation skips Start but leaves the subscription and the reported
            // activity in place until OnNavigatedFrom.
            if (token.IsCancellationRequested)
            {
                return;
            }

            Start();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            applicationObserver.Unsubscribe(this);
            Stop();
            ActivityHandler(this, new ActivityArgs(false) { IsIndeterminate = true });
            base.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// Does nothing while the worker is busy, so a Start right after Stop is ignored if the
        /// previous loop has not exited yet.
        /// </summary>
        public void Start()
        {
            if (!PoolingWorker.IsBusy)
            {
                PoolingWorker.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            PoolingWorker.CancelAsync();
        }

        protected virtual void PoolingWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            int count = 0;
            bool isFirstRead = true;
            while (!PoolingWorker.CancellationPending)
            {
                try
                {
                    // Because the sleep comes first, a cancellation during it is seen only after
                    // it ends, up to one Interval later.
                    Thread.Sleep(Interval);
                    foreach (var category in Categories)
                    {
                        foreach (var value in category.DataValues)
                        {
                            if (PoolingWorker.CancellationPending)
                            {
                                break;
                            }
                            // Always read on the first iteration to assert correct display of all values
                            if (isFirstRead)
                            {
                                // Blocks the worker thread until the read task completes, so
                                // values are read one after another.
                                value.ReadValue().GetAwaiter().GetResult();
                            }
                            // After the first iteration, only read values that have an InputValue, i.e. all first check, all 0 values will be ignored since we don't know if either the value is 0 or if it was default
                            else if(value.InputValue != null && value.InputValue.ToString() != "0")
                            {
                                value.ReadValue().GetAwaiter().GetResult();
                            }
                        }

                        // The inner break leaves only the current category; this check also ends
                        // the pass over the remaining categories.
                        if (PoolingWorker.CancellationPending)
                        {
                            break;
                        }
                    }
                    // Example: pass 1 reads everything and sets count to 1. Passes 2 to 11 read
                    // only set, non-zero values. After pass 11, count is 11, so it resets and pass
                    // 12 reads everything again.
                    count++;
                    isFirstRead = false;
                    if (count > 10)
                    {
                        count = 0;
                        isFirstRead = true;
                    }
                }
                catch (Exception exception)
                {
                    // Somehow an exception-catcher is needed here, since throwing an exception in the worker thread leads to fopping the GUI, even though the exception maybe handled up the stackstrace.
                }
            }
        }
    }
}
