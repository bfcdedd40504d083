/*
 * Calculation modes; CALC_MAX is 3, the count of members before it.
 */
namespace Diagnostic.Common.Constants
{
    public enum APP_MPE_CalibrationCalculate
    {
        APPMPECALIBRATION_CALC_NONE = 0,
        APPMPECALIBRATION_CALC_TABLE,
        APPMPECALIBRATION_CALC_FACTOR,
        APPMPECALIBRATION_CALC_MAX
    }
}
