/*
 * Defines firmware install steps shown as LEDs and the states each can take. CURRENT is -1, so the
 * steps number from 0 upward.
 */
namespace DiagnosticGui.Constants;

public enum FirmwareLed
{
    CURRENT = -1,
    DETECT_USB_BOOT_LOADER,
    INITIALIZE_ATTRIBUTE_DATABASE,
    COM_HARDWARE_VALID,
    INITIALIZE_COMMUNICATIONS,
    BOOT_LOADER_MODE_DETECTED,
    READ_DEVICE_CONFIGURATION,
    LOAD_ENCRYPTED_FIRMWARE,
    INITIALIZE_ENCRYPTED_BURN,
    PROCESS_FIRMWARE_PACKETS,
    VERIFY_FIRMWARE_SIGNATURE,
    FIRMWARE_UPDATE_COMPLETE
}

public enum FirmwareLedState
{
    OFF,
    IDLE,
    ON,
    ERROR
}
