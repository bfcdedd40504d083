/*
 * Comparison operators for write-state tests, bracketed by NO_TEST (0) and INVALID_DEFINITION (6).
 */
namespace Diagnostic.Common.Constants
{
    public enum ManufacturingWriteStateOperators
    {
        NO_TEST,
        LESS_THAN,
        LESS_THAN_OR_EQUAL,
        EQUAL,
        GREATER_THAN,
        GREATER_THAN_OR_EQUAL,
        INVALID_DEFINITION,
    }
}
