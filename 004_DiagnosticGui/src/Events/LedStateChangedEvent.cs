using DiagnosticGui.Events.EventArgs;
using Prism.Events;

namespace DiagnosticGui.Events
{
    /// <summary>
    /// One firmware update step indicator changed state.
    /// </summary>
    public class LedStateChangedEvent : PubSubEvent<LedStateChangedDetails>
    {
    }
}
