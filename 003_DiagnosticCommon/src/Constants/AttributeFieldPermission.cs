/*
 * Values start at 1, so zero matches no member.
 */
namespace Diagnostic.Common.Constants
{
    public enum AttributeFieldPermission
    {
        READ_ONLY = 1,
        READ_WRITE = 2,
        SERVICE_ONLY = 3
    }
}
