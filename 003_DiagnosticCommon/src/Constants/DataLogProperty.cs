/*
 * Data-log properties; DATA_LOG_PROPERTY_MAX is 5, the count before it.
 */
namespace Diagnostic.Common.Constants
{
	public enum DataLogProperty
	{
		DATA_LOG_FLOW,
		DATA_LOG_TEMP_SUPPLY,
		DATA_LOG_TEMP_RETURN,
		DATA_LOG_ENERGY,
		DATA_LOG_AUX_IN,
		DATA_LOG_PROPERTY_MAX
	}
}
