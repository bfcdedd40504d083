// Stand-in for Prism's PubSubEvent (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Events
{
    /// <summary>
    /// Event without a payload.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action)
        {
            AddSubscription(action);
        }

        public void Publish()
        {
            foreach (Action action in GetLiveSubscribers())
            {
                action();
            }
        }
    }
}
