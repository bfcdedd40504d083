using Diagnostic.Common.Handler;
using Prism.Events;

namespace DiagnosticGui.Events
{
    /// <summary>
    /// Announces an object whose activity and progress callbacks the busy indicator should follow.
    /// </summary>
    public class ActivityNotifierEvent : PubSubEvent<IActivityNotifier>
    {
    }
}
