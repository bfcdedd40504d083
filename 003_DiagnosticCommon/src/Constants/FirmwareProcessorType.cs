/*
 * Firmware processor targets, with NONE at 0 and FU_PROCESSOR_TYPE_MAX at 4.
 */
namespace Diagnostic.Common.Constants
{
    public enum FirmwareProcessorType
    {
        NONE,
        SAME70,
        STM32,
        SAM4E,
        FU_PROCESSOR_TYPE_MAX
    }
}
