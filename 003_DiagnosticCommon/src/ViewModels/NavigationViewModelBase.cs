using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Regions;

namespace Diagnostic.Common.ViewModels
{
    /// <summary>
    /// View model of a page shown in a region by navigation. The page is kept alive and reused, so
    /// navigating back to it calls OnNavigated again on the same instance. The token passed to
    /// OnNavigated is cancelled when the region navigates away.
    /// </summary>
    public abstract class NavigationViewModelBase : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        public bool KeepAlive => true;

        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            tokenSource?.Cancel();
            tokenSource = new CancellationTokenSource();
            // A failure in the page's navigation work is logged rather than lost with the task.
            OnNavigated(navigationContext, tokenSource.Token)
                .ContinueWith(task => OnError(task.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            tokenSource?.Cancel();
        }

        protected virtual Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            return Task.CompletedTask;
        }

        private CancellationTokenSource tokenSource;
    }
}
