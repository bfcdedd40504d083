/*
 * Caption layouts for pick-list labels, choosing which of value, abbreviation and description
 * appear and with which separators.
 */
namespace Diagnostic.Common.Constants
{
    public enum PickListLabelCaptionFormat
    {
        VALUE,
        VALUE_MINUS_ABBREVIATION,
        VALUE_MINUS_DESCRIPTION,
        ABBREVIATION,
        DESCRIPTION,
        VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION,
        ABBREVIATION_MINUS_DESCRIPTION
    }
}
