/*
 * Operations numbered RECORD 0 to EDIT_SECONDARY_CALIBRATION_EXPORT_LOCATION 11; automation,
 * automation prompt and secondary export location each have separate DISABLE and ENABLE members.
 */
namespace Diagnostic.Common.Constants
{
    public enum AccessLevelOperation
    {
        RECORD,
        EXPORT,
        RELOAD,
        INITIALIZE,
        STREAM,
        DISABLE_AUTOMATION,
        ENABLE_AUTOMATION,
        DISABLE_SECONDARY_CALIBRATION_EXPORT_LOCATION,
        ENABLE_SECONDARY_CALIBRATION_EXPORT_LOCATION,
        DISABLE_AUTOMATION_PROMPT,
        ENABLE_AUTOMATION_PROMPT,
        EDIT_SECONDARY_CALIBRATION_EXPORT_LOCATION
    }
}
