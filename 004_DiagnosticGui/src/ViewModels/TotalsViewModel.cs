using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Ioc;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Lists the device's totalizers: one category of the attributes whose names hold "Total",
    /// rebuilt on the first navigation after fresh device data and read again on later visits.
    /// </summary>
    public class TotalsViewModel : PatternCategoryViewModel<RegexFilteredViewModel>
    {
        private const string TotalsPattern = "[Tt]otal";

        private readonly IContainerProvider container;
        private bool isRefresh = true;

        public TotalsViewModel(IContainerProvider container, IDataService dataService)
        {
            this.container = container;
            dataService.DataReady += (sender, args) => isRefresh = true;
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            await base.OnNavigated(context, token);

            if (isRefresh)
            {
                isRefresh = false;
                var category = container.Resolve<RegexFilteredViewModel>();
                category.Name = "Totals";
                category.Pattern = TotalsPattern;

                // Categories is bound to the view, so it is changed on the UI thread.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    foreach (var old in Categories)
                    {
                        old.Dispose();
                    }
                    Categories.Clear();
                    Categories.Add(category);
                });
            }

            foreach (var category in Categories)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                await category.Load();
            }
        }
    }
}
