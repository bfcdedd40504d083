/*
 * Zero-offset states for the 010104 variant; ELECT0_BAD through TIMEOUT come before NOTIFICATION,
 * so NOTIFICATION is 14 here against 10 in ZeroOffsetState_010103, and MAX is 16.
 */
namespace Diagnostic.Common.Constants
{
    public enum ZeroOffsetState_010104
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
        ELECT0_BAD,
        ELECT1_BAD,
        ELECT_BOTH,
        TIMEOUT,
        NOTIFICATION,
        ABORT,
        MAX
    }
}
