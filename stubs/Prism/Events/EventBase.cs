// Stand-in for Prism's EventBase (the Prism library is not served by the package registry here): only what PubSubEvent needs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Holds an event's subscribers. A subscriber's target object is held weakly, as Prism does by
    /// default: a view model that is no longer used stops receiving the event once it is collected.
    /// Publishing runs the subscribers on the publisher's thread.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        internal void AddSubscription(Delegate action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (subscriptions)
            {
                subscriptions.Add(new Subscription(action));
            }
        }

        /// <summary>
        /// The subscribers still alive, in subscription order; those whose target was collected
        /// are dropped.
        /// </summary>
        internal List<Delegate> GetLiveSubscribers()
        {
            var live = new List<Delegate>();
            lock (subscriptions)
            {
                for (var i = subscriptions.Count - 1; i >= 0; i--)
                {
                    var target = subscriptions[i].GetDelegate();
                    if (target == null)
                    {
                        subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        live.Insert(0, target);
                    }
                }
            }

            return live;
        }

        private sealed class Subscription
        {
            private readonly Delegate strong;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public Subscription(Delegate action)
            {
                if (action.Target == null)
                {
                    strong = action;
                }
                else
                {
                    weakTarget = new WeakReference(action.Target);
                    method = action.Method;
                    delegateType = action.GetType();
                }
            }

            public Delegate GetDelegate()
            {
                if (strong != null)
                {
                    return strong;
                }

                var target = weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(delegateType, target, method);
            }
        }
    }
}
