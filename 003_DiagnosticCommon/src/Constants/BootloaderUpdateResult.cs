/*
 * Update outcomes; UNKNOWN is 0, so an unset value reads as UNKNOWN.
 */
namespace Diagnostic.Common.Constants
{
	public enum BootloaderUpdateResult
	{
		UNKNOWN = 0,
		VALID,
		ERROR,
		CANCELLED
	}
}
