/*
 * Shows two card groups of analog data values and polls them on a BackgroundWorker while the view
 * is active. On navigation it builds a top group from database entries whose original name
 * contains "slope" or "offset" and a bottom group from class 205 instances, then starts the
 * worker. Navigating away requests cancellation. Each pass sleeps one Interval and then reads
 * values in turn. The first pass and every 11th pass after it read all values. Other passes read
 * only values whose input is non-null and not "0".
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Diagnostic.Common.Data.Abstract;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Abstract;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.Data;
using System.Windows;
using System.Windows.Threading;

namespace DiagnosticGui.ViewModels
{
    public class Sys1000AnalogDataViewModel : NavigationViewModelBase
    {
        private NavCategoryViewModel<FilteredViewModel> topValues;
        private NavCategoryViewModel<FilteredViewModel> bottomValues;

        public NavCategoryViewModel<FilteredViewModel> TopValues
        {
            get => topValues;
            set=> SetProperty(ref topValues, value);
        }

        public NavCategoryViewModel<FilteredViewModel> BottomValues
        {
            get => bottomValues;
            set => SetProperty(ref bottomValues, value);
        }

        private readonly IContainerProvider containerProvider;
        private readonly IDataService dataService;

        /// <summary>
        /// Created with cancellation support. DoWork runs on a background thread, so reads never
        /// block the UI thread.
        /// </summary>
        public BackgroundWorker PoolingWorker { get; set; }
        /// <summary>
        /// One second between polling passes; the time taken by the reads is added on top of this.
        /// </summary>
        protected TimeSpan Interval = TimeSpan.FromSeconds(1);

        public Sys1000AnalogDataViewModel(IContainerProvider containerProvider)
        {
            this.containerProvider = containerProvider;

            this.PoolingWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            this.PoolingWorker.DoWork += this.PoolingWorkerOnDoWork;

            this.dataService = containerProvider.Resolve<IDataService>();
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            await base.OnNavigated(context, token);

            // string.Contains is case-sensitive here, so names with "Slope" or "Offset" in another
            // casing are not matched.
            var topattributes = this.dataService.Database.dbMain
                .Where(x => x.Value.strNameOriginal.Contains("slope") || x.Value.strNameOriginal.Contains("offset")).Select(x =>  x.Value);

            AttributeCardFilter topValuesFilter = new AttributeCardFilter("Slope & offset", 4, topattributes);
            this.TopValues = new CardNavCategoryViewModel(
                topValuesFilter,
                this.containerProvider, this.containerProvider.Resolve<IDataService>());
            // OnNavigatedTo runs synchronously on the UI dispatcher, because after the await this
            // method may continue on another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.TopValues.OnNavigatedTo(context);
            });

            // Instance IDs of every class 205 entry, cast to int, choose the cards in the bottom
            // group.
            var containerValues = this.dataService.Database.dbMain.Where(x => x.Value.cIDList.ClassID == 205).Select(x => (int)x.Value.cIDList.InstanceID);

            ClassCardFilter bottomValuesFilter = new ClassCardFilter("Values", 4, new int[] { 205 }, containerValues);
            this.BottomValues = new CardNavCategoryViewModel(
                bottomValuesFilter,
                this.containerProvider, this.containerProvider.Resolve<IDataService>());
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.BottomValues.OnNavigatedTo(context);
            });
            // Called only after both groups are assigned, because the worker loop reads TopValues
            // and BottomValues.
            this.Start();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            Stop();
        }

        public void Start()
        {
            // RunWorkerAsync throws if the worker is already running, so a repeated navigation
            // does not start a second loop.
            if (!PoolingWorker.IsBusy)
            {
                PoolingWorker.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            // This only sets CancellationPending. A read already in progress finishes, and the
            // loop exits at its next check.
            PoolingWorker.CancelAsync();
        }

        protected virtual void PoolingWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            int count = 0;
            bool isFirstRead = true;
            while (!PoolingWorker.CancellationPending)
            {
                // An exception from any read is caught below and the loop goes on with the next
                // pass. Because count++ is skipped, that pass does not count toward the 11-pass
                // cycle.
                try
                {
                    // The sleep comes before the reads, so the first values show one Interval
                    // after Start.
                    Thread.Sleep(this.Interval);
                    foreach (var values in TopValues.Categories)
                    {
                        foreach (var value in values.DataValues)
                        {
                            // This breaks only the inner loop; the check after it also leaves the
                            // category loop.
                            if (PoolingWorker.CancellationPending)
                                break;
                            if (isFirstRead)
                            {
                                // Each read is blocked on until it finishes, so values are read
                                // one at a time in order.
                                value.ReadValue().GetAwaiter().GetResult();
                            }
                            else
                            {
                                // Values that are null or "0" are skipped here and refresh only on
                                // a full pass.
                                if (value.InputValue != null && !string.Equals(value.InputValue.ToString(), "0"))
                                {
                                    value.ReadValue().GetAwaiter().GetResult();
                                }
                            }
                        }

                        if (PoolingWorker.CancellationPending)
                            break;
                    }

                    foreach (var values in BottomValues.Categories)
                    {
                        foreach (var value in values.DataValues)
                        {
                            if (PoolingWorker.CancellationPending)
                                break;
                            if (isFirstRead)
                            {
                                value.ReadValue().GetAwaiter().GetResult();
                            }
                            else
                            {
                                if (value.InputValue != null && !string.Equals(value.InputValue.ToString(), "0"))
                                {
                                    value.ReadValue().GetAwaiter().GetResult();
                                }
                            }
                        }

                        if (PoolingWorker.CancellationPending)
                            break;
                    }

                    // For example, pass 1 reads everything and sets count to 1. Passes 2 to 11 are
                    // filtered. Pass 11 raises count to 11, which resets it, so pass 12 reads
                    // everything again, and the cycle goes on with passes 23, 34 and so on.
                    count++;
                    isFirstRead = false;
                    if (count > 10)
                    {
                        count = 0;
                        isFirstRead = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
