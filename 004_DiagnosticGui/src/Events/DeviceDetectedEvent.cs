using Diagnostic.Common.Events.Args;
using Prism.Events;

namespace DiagnosticGui.Events
{
    /// <summary>
    /// Published once the connected device's type is known; the nav menu rebuilds its items for it.
    /// </summary>
    public class DeviceDetectedEvent : PubSubEvent<DeviceTypeDetectedArgs>
    {
    }
}
