/*
 * Calibration input row carrying voltage, offset and gain values as text.
 */
namespace Diagnostic.Common.Data
{
    public class CalibrationItemInput : CalibrationItem
    {
        public string CalVolt { get; set; }
        public string CalOffset { get; set; }
        public string CalGain { get; set; }
    }
}
