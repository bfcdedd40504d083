/*
 * Holds settable handlers for activity and progress events, plus an OnDisposeAction that takes the
 * notifier itself as its argument.
 */
using System;

using Diagnostic.Common.Events.Args;

namespace Diagnostic.Common.Handler
{
    public interface IActivityNotifier
    {
        EventHandler<ActivityArgs> ActivityHandler { get; set; }

        EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        Action<IActivityNotifier> OnDisposeAction { get; set; }
    }
}
