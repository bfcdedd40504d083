/*
 * Kind of a hint: None (0), Attribute (1) or Operation (2).
 */
namespace Diagnostic.Common.Constants
{
    public enum HintType
    {
        None,
        Attribute,
        Operation
    }
}
