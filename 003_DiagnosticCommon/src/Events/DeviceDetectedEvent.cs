using Diagnostic.Common.Events.Args;
using Prism.Events;

namespace Diagnostic.Common.Events
{
    /// <summary>
    /// Published by the device link once the identity read has found the device type; the
    /// navigation menu rebuilds itself for that type.
    /// </summary>
    public class DeviceDetectedEvent : PubSubEvent<DeviceTypeDetectedArgs>
    {
    }
}
