/*
 * Zero-offset states for the 010103 variant, from INITIALIZE 0 to ABORT 11; from NOTIFICATION on,
 * the values differ from ZeroOffsetState_010104.
 */
namespace Diagnostic.Common.Constants
{
    public enum ZeroOffsetState_010103
    {
        INITIALIZE,
        IDLE,
        WARMUP,
        DATA,
        AVERAGE,
        CHECK,
        CHECK_OFFSET,
        VALID,
        BAD_OFFSET,
        EMPTY_PIPE,
        NOTIFICATION,
        ABORT
    }
}
