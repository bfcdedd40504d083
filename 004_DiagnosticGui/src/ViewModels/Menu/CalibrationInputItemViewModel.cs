/*
 * Holds one calibration point's input values as bindable text for an editable row, seeded from a
 * calibration item.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    public class CalibrationInputItemViewModel : BindableBase
    {
        private string point;
        private string voltage;
        private string calOffset;
        private string calGain;

        public string CalPoint
        {
            get => point;
            // CalPoint is set only in the constructor and raises no change notification.
            private set => point = value;
        }

        public string CalVolt
        {
            get => voltage;
            set => SetProperty(ref voltage, value);
        }

        public string CalOffset
        {
            get => calOffset;
            set => SetProperty(ref calOffset, value);
        }

        public string CalGain
        {
            get => calGain;
            set => SetProperty(ref calGain, value);
        }

        public CalibrationInputItemViewModel(ICalibrationItem item)
        {
            CalPoint = item.CalPoint;
            // Voltage, offset and gain are copied only from a CalibrationItemInput; any other item
            // leaves them null and sets just the point.
            if (item is CalibrationItemInput calItem)
            {
                CalVolt = calItem.CalVolt;
                CalOffset = calItem.CalOffset;
                CalGain = calItem.CalGain;
            }
        }
    }
}
