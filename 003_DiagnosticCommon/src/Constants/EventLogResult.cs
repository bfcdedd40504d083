namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Byte positions in an event log record (class 0xB1): the time stamp (year counted from
    /// 2000), the EventLogType code, then an optional data byte that short records leave out.
    /// </summary>
    public enum EventLogResult
    {
        YEAR = 0,
        MONTH,
        DAY,
        HOURE,
        MINUTE,
        SECOND,
        TYPE,
        DATA
    }
}
