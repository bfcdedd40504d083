// Stand-in for Prism's IEventAggregator (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Events
{
    /// <summary>
    /// Hands out one shared instance of each event type, so publishers and subscribers meet.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
