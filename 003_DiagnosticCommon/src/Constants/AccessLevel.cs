/*
 * Access levels from NONE_DEFINED at 0 up to ADMIN at 3.
 */
namespace Diagnostic.Common.Constants
{
    public enum AccessLevel
    {
        NONE_DEFINED,
        USER,
        TECHNICIAN,
        ADMIN
    }
}
