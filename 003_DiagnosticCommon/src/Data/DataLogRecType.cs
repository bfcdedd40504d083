/*
 * Byte-sized data log record kinds: none 0, data 1, date-time change 2.
 */
namespace Diagnostic.Common.Data
{
    public enum DataLogRecType : byte
    {
        DATA_LOG_REC_NONE,
        DATA_LOG_REC_DATA,
        DATA_LOG_REC_DATE_TIME_CHG
    }
}
