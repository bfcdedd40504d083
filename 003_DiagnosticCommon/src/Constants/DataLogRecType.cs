/*
 * Record kinds: NONE 0, DATA 1, DATE_TIME_CHG 2.
 */
namespace Diagnostic.Common.Constants
{
	public enum DataLogRecType
	{
		DATA_LOG_REC_NONE = 0,
		DATA_LOG_REC_DATA,
		DATA_LOG_REC_DATE_TIME_CHG
	}
}
