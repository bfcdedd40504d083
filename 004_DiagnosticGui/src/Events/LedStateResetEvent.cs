using Prism.Events;

namespace DiagnosticGui.Events
{
    /// <summary>
    /// All firmware update step indicators return to their starting state.
    /// </summary>
    public class LedStateResetEvent : PubSubEvent
    {
    }
}
