/*
 * Short device names, NONE at 0 through BL at 5.
 */
namespace Diagnostic.Common.Constants
{
	public enum DeviceAbbreviation
	{
		NONE = 0,
		SYS1000,
		MPE,
		COM1000,
		COMBOARD,
		BL
	}
}
