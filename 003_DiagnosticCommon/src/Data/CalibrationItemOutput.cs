/*
 * Calibration output row holding measured time, pulse count, actual flow and temperature, all as
 * text.
 */
namespace Diagnostic.Common.Data
{
    public class CalibrationItemOutput : CalibrationItem
    {
        public string CalMeasuredTimeSec { get; set; }
        public string CalMeasuredPulses { get; set; }
        public string CalActualFlowGPM { get; set; }
        public string CalTemperature { get; set; }
    }
}
