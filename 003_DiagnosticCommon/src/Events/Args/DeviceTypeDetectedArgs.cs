/*
 * Carries a detected DeviceType to event handlers; the value is set only at construction.
 */
using Diagnostic.Common.Constants;
using System;

namespace Diagnostic.Common.Events.Args
{
    public class DeviceTypeDetectedArgs : EventArgs
    {
        public DeviceTypeDetectedArgs(DeviceType type)
        {
            Type = type;
        }

        public DeviceType Type { get; }
    }
}
