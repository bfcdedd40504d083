/*
 * MPC timer states, from NOT_USED at 0 to TIMER_COMPLETE at 3.
 */
namespace Diagnostic.Common.Constants
{
    public enum MPCState
    {
        NOT_USED,
        TIMER_WAITING,
        TIMER_IN_HANDLER,
        TIMER_COMPLETE
    }
}
