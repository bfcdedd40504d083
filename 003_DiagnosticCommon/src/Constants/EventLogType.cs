/*
 * Event codes for device event log records, numbered implicitly from 0 in declaration order, so
 * inserting or reordering a member shifts every value after it.
 */
namespace Diagnostic.Common.Constants
{
    public enum EventLogType
    {
        EventLogTypeNull,
        EventLogTypePowerUp,
        EventLogTypePowerDown,
        EventLogTypeSystemReset,
        EventLogTypeTimeChanged,
        EventLogTypeDateChanged,
        EventLogTypeConfigChanged,
        EventLogTypeResetCountsCleared,
        EventLogTypeEventLogCleared,
        EventLogTypeGrandTotalsCleared,
        EventLogTypeGrandTotalsCorrupted,
        EventLogTypeYearlyTotalsCleared,
        EventLogTypeYearlyTotalsCorrupted,
        EventLogTypeUserDefTotalsCleared,
        EventLogTypeHardFault,
        EventLogTypeStackOverflow,
        EventLogTypeMallocFail,
        EventLogTypeI2CFail,
        EventLogTypeRtcFail,
        EventLogTypeEEPROMFail,
        EventLogTypeTaskUnresponsive,
        EventLogTypeBacnetObjectCreateFail,
        EventLogTypeFlowSampleOverrun1,
        EventLogTypeFlowSampleOverrun2,
        EventLogTypeBluetoothFail,
        /// <summary>
        /// Its value, 25, equals the number of codes declared before it; a new code added above it
        /// raises this value by one.
        /// </summary>
        EventLogTypeMax
    }
}
