using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Loading;
using DynamicData;
using Prism.Ioc;

namespace Diagnostic.Common.Services.Abstract
{
    /// <summary>
    /// Base of the data providers: one DynamicData source list that view models bind to, filled by
    /// the subclass's OnLoadData. Each Load cancels the load still running and starts a new one
    /// with its own token.
    /// </summary>
    public abstract class DataProviderBase<T> : IDataProvider<T>, ILoader
    {
        protected readonly IDataService DataService;
        protected readonly IContainerProvider Container;
        protected readonly ISourceList<T> items = new SourceList<T>();

        /// <summary>
        /// Token source of the current load; null before the first Load.
        /// </summary>
        protected CancellationTokenSource CancellationTokenSource;

        protected DataProviderBase(IDataService dataService, IContainerProvider container)
        {
            DataService = dataService;
            Container = container;
        }

        public virtual LoadPriority Priority => LoadPriority.Low;

        public ISourceList<T> Source()
        {
            return items;
        }

        public Task Load(params object[] parameters)
        {
            CancellationTokenSource?.Cancel();
            CancellationTokenSource = new CancellationTokenSource();
            return OnLoadData(parameters ?? new object[0], CancellationTokenSource.Token);
        }

        /// <summary>
        /// Fills items from the parameters given to Load; stops early when the token is cancelled.
        /// </summary>
        protected abstract Task OnLoadData(object[] parameters, CancellationToken token);
    }
}
