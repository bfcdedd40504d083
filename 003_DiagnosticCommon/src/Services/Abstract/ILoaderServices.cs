/*
 * Loader service that is started and stopped explicitly and reports activity notifications.
 */
using Diagnostic.Common.Handler;

namespace Diagnostic.Common.Services.Abstract
{
    public interface ILoaderServices : IActivityNotifier
    {
        void Start();

        void Stop();
    }
}
