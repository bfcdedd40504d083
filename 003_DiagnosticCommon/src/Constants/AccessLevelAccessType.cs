/*
 * Access grades: NO_ACCESS 0, READ 1, READ_WRITE 2.
 */
namespace Diagnostic.Common.Constants
{
    public enum AccessLevelAccessType
    {
        NO_ACCESS,
        READ,
        READ_WRITE
    }
}
