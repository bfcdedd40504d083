// Stand-in for Prism's PubSubEvent<TPayload> (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Events
{
    /// <summary>
    /// Event carrying a payload of type TPayload.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action)
        {
            AddSubscription(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in GetLiveSubscribers())
            {
                action(payload);
            }
        }
    }
}
