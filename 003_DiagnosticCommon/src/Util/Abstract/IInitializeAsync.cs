/*
 * Contract for cancellable asynchronous setup that yields an untyped result through a Task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Diagnostic.Common.Util.Abstract
{
    public interface IInitializeAsync
    {
        Task<object> InitializeAsync(CancellationToken token, params object[] parameters);
    }
}
