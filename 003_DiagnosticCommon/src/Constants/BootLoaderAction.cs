/*
 * Bootloader actions numbered NONE 0 through VERIFY_APPLICATION_BURN 9.
 */
namespace Diagnostic.Common.Constants
{
	public enum BootLoaderAction
	{
		NONE = 0,
		DOWNLOAD,
		PAUSE,
		ABORT,
		PAGE_BURN,
		CHECK_APPLICATION_CRC,
		APPLICATION_BURN,
		ENTER_BOOT_MODE,
		ERASE_APPLICATION_MEMORY,
		VERIFY_APPLICATION_BURN
	}
}
