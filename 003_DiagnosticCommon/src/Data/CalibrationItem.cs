using Diagnostic.Common.Data.Abstract;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Base of the calibration rows: the calibration point they belong to, kept as text.
    /// </summary>
    public abstract class CalibrationItem : ICalibrationItem
    {
        public string CalPoint { get; set; }
    }
}
