/*
 * Calibration row holding an index with voltage and velocity kept as text.
 */
namespace Diagnostic.Common.Data
{
    public class CalibrationInterpolatedItem : CalibrationItem
    {
        public int Index { get; set; }
        public string Voltage { get; set; }
        public string Velocity { get; set; }
    }
}
