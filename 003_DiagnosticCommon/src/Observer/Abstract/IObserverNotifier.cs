/*
 * Subject that subscribes and unsubscribes observers and notifies them with a value.
 */
namespace Diagnostic.Common.Observer.Abstract
{
    public interface IObserverNotifier<TParam>
    {
        void Subscribe(INotified<TParam> notified);

        void Unsubscribe(INotified<TParam> notified);

        void Notify(TParam value);
    }
}
