/*
 * Vendor identifiers: NONE at 0, then five vendors numbered 1 to 5.
 */
namespace Diagnostic.Common.Constants
{
    public enum VendorID
    {
        NONE,
        DRANOVIA,
        OBNERIX,
        AIR_MONITOR,
        FOX_THERMAL,
        DORVIRIO
    }
}
