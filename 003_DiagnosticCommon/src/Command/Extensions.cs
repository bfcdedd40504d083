/*
 * Awaits a task inside async void so callers need not; exceptions go to errorHandler with an empty
 * message, or are dropped when it is null.
 */
using Diagnostic.Common.Handler;
using System.Threading.Tasks;

namespace Diagnostic.Common.Command
{
    public static class Extensions
    {
        public static async void FireAndForget(this Task task, IErrorHandler errorHandler)
        {
            try
            {
                await task;
            }
            catch (System.Exception ex)
            {
                errorHandler?.OnError(ex, "");
            }
        }
    }
}
