/*
 * Calibration entry whose calibration point is held as a settable string.
 */
namespace Diagnostic.Common.Data.Abstract
{
    public interface ICalibrationItem
    {
        string CalPoint { get; set; }
    }
}
