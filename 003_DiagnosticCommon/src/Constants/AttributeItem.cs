/*
 * Seven attribute items, ACCESS_LEVEL at 0 through SIM_RANGE at 6.
 */
namespace Diagnostic.Common.Constants
{
	public enum AttributeItem
	{
		ACCESS_LEVEL, 
		PICK_LIST, 
		TAG_SET,
		MFG_WRITE_STATE,
		SIM_DEFAULT,
		SIM_TYPE,
		SIM_RANGE
	}
}
