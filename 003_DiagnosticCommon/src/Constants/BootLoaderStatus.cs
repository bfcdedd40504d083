/*
 * Status codes with explicit values 0 to 15, so reordering members leaves each number unchanged.
 * SUCCESS is 0 and every other member is nonzero.
 */
namespace Diagnostic.Common.Constants
{
	public enum BootLoaderStatus
	{
		SUCCESS = 0,
		HALF_PAGE_DECRYPT_ERROR = 1,
		PACKET_ORDER_ERROR = 2,
		APPLICATION_CRC_ERROR = 3,
		FLASH_WRITE_FAILURE = 4,
		BOOT_MODE_FAILURE = 5,
		FIRMWARE_TARGET_MISMATCH = 6,
		MEMORY_ERASE_ERROR = 7,
		MEMORY_UNLOCK_ERROR = 8,
		MEMORY_LOCK_ERROR = 9,
		FIRMWARE_WRITE_INCOMPLETE = 10,
		APPLICATION_START_ADDRESS_INVALID = 11,
		RSA_ENCRYPTED_AES_KEY_REQUIRED = 12,
		ABORT_COMMAND_INVALID_STATE = 13,
		AES_IV_REQUIRED = 14,
		FACTORY_PASSWORD_ERROR = 15
	}
}
