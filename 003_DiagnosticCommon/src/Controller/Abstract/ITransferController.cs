/*
 * Asynchronous begin, pause, cancel and reset of a transfer, with activity reported through
 * IActivityNotifier.
 */
using System.Threading.Tasks;

using Diagnostic.Common.Handler;

namespace Diagnostic.Common.Controller.Abstract
{
    public interface ITransferController<T> : IActivityNotifier
    {
        Task Begin();

        Task Pause();

        Task Cancel();

        Task Reset();
    }
}
