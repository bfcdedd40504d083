/*
 * Offers a factory for help-screen view models alongside synchronous and asynchronous
 * initialization. All three share one isInitialized flag, so whichever initializer runs first
 * marks the instance initialized for both.
 */
using System.Threading.Tasks;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Factory
{
    public class HelpScreenDisplayFactory : IFactory<BindableBase>, IInitializeAsync, IInitialize
    {
        private readonly IDataService dataService;
        /// <summary>
        /// Set by the first call to either initializer and never cleared, so each instance
        /// initializes only once.
        /// </summary>
        private bool isInitialized;

        public HelpScreenDisplayFactory(IDataService dataService)
        {
            this.dataService = dataService;
        }

        /// <summary>
        /// The flag is set before the task starts, so the Initialize call inside the task finds it
        /// already true and the task's result is null. Any later call returns a completed task
        /// holding a new object.
        /// </summary>
        public Task<object> InitializeAsync(System.Threading.CancellationToken token, params object[] parameters)
        {
            if (!isInitialized)
            {
                isInitialized = true;
                return Task.Factory.StartNew(() =>
                {
                    return Initialize(parameters);
                }, token);
            }

            return Task.FromResult<object>(new object());
        }

        #region Implementation of IFactory<out BindableBase>

        public BindableBase GetInstance(params object[] parameters)
        {
            if (parameters != null && parameters.Length != 0)
            {
                var p = parameters[0];
                if (p is DeviceType deviceType)
                {
                }
            }

            return null;
        }

        #endregion

        #region Implementation of IInitialize

        public object Initialize(params object[] parameters)
        {
            if (!isInitialized)
            {
                isInitialized = true;
                return null;
            }

            return null;
        }

        #endregion
    }
}
