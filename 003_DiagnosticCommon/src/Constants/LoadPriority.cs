/*
 * Loader priority levels, numbered from Low 0 up to High 2.
 */
namespace Diagnostic.Common.Constants
{
    public enum LoadPriority
    {
        Low,
        Medium,
        High
    }
}
