using System;
using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Events
{
    /// <summary>
    /// One device operation whose slice of the application log is exported: who raised it, the
    /// operation, the device and its serial number, and the log start and end locations. The
    /// export file is set later through SetDiagnosticFile.
    /// </summary>
    public class DeviceEvent
    {
        public string SourceFunction { get; }
        public DeviceOperation Operation { get; }
        public DeviceType Device { get; }
        public string SerialNumber { get; }
        public long LogFileStartLocation { get; }
        public long LogFileEndLocation { get; }

        /// <summary>
        /// Local time the event was created; it names the export file and its month folder.
        /// </summary>
        public DateTime CreatedAt { get; }

        public string DiagnosticLogFileFolder { get; private set; } = "";
        public string DiagnosticLogFileNameOnly { get; private set; } = "";
        public string DiagnosticLogFileFullPath { get; private set; } = "";

        public DeviceEvent(string sourceFunction, DeviceOperation operation, DeviceType device, string serialNumber, long logFileStartLocation, long logFileEndLocation)
        {
            SourceFunction = sourceFunction;
            Operation = operation;
            Device = device;
            SerialNumber = serialNumber;
            LogFileStartLocation = logFileStartLocation;
            LogFileEndLocation = logFileEndLocation;
            CreatedAt = DateTime.Now;
        }

        public void SetDiagnosticFile(string folder, string fileNameOnly, string fullPath)
        {
            DiagnosticLogFileFolder = folder;
            DiagnosticLogFileNameOnly = fileNameOnly;
            DiagnosticLogFileFullPath = fullPath;
        }
    }
}
