/*
 * Carries what ScriptProcessor sends through UpdateEventHandler around each terminal read or
 * write: the handler method name and the operation, plus, after the access, the device type,
 * serial number and a span of the log file.
 */
using System;
using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Scripts.Abstract
{
    public class ScriptProcessorEventArgs : EventArgs
    {
        public string            MethodName    { get; }
        public DeviceOperation   Operation     { get; }
        public DeviceType        Type          { get; }
        public string            SerialNumber  { get; }
        public long              LogStartLocation     { get; }
        public long              LogEndLocation       { get; }

        /// <summary>
        /// Used for the event raised before the device access; Type, SerialNumber and both log
        /// locations keep their default values.
        /// </summary>
        public ScriptProcessorEventArgs(string methodName, DeviceOperation operation)
        {
            MethodName = methodName;
            Operation  = operation;
        }

        /// <summary>
        /// Used after the access; the start comes from clsGlobals.DeviceEventStartLogLocation and
        /// the end from the log file's current length.
        /// </summary>
        public ScriptProcessorEventArgs(string           methodName,
                                        DeviceOperation   operation,
                                        DeviceType       type,
                                        string           serialNumber,
                                        long             logStartLocation,
                                        long             logEndLocation)
        {
            MethodName   = methodName;
            Operation    = operation;
            Type         = type;
            SerialNumber = serialNumber;
            LogStartLocation    = logStartLocation;
            LogEndLocation      = logEndLocation;
        }
    }
}
