/*
 * Holds one calibration point's measured output values as bindable text for a row, seeded from a
 * calibration item.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    public class CalibrationOutputItemViewModel : BindableBase
    {
        private string point;
        private string measuredtimesec;
        private string deviceFlow;
        private string referenceflowgpm;
        private string actualtemp;

        public string CalPoint
        {
            get => point;
            // CalPoint is set once in the constructor without change notification.
            private set => point = value;
        }

        public string CalMeasuredTimeSec
        {
            get => measuredtimesec;
            set => SetProperty(ref measuredtimesec, value);
        }

        public string DeviceFlowGPM
        {
            get => deviceFlow;
            set => SetProperty(ref deviceFlow, value);
        }

        public string ReferenceFlowGPM
        {
            get => referenceflowgpm;
            set => SetProperty(ref referenceflowgpm, value);
        }

        public string CalActualTemp
        {
            get => actualtemp;
            set => SetProperty(ref actualtemp, value);
        }

        public CalibrationOutputItemViewModel(ICalibrationItem calibrationItem)
        {
            CalPoint = calibrationItem.CalPoint;
            // Values are copied only from a CalibrationItemOutput; any other item type leaves them
            // null.
            if (calibrationItem is CalibrationItemOutput calItem)
            {
                CalMeasuredTimeSec = calItem.CalMeasuredTimeSec;
                // DeviceFlowGPM is filled from the item's CalMeasuredPulses and ReferenceFlowGPM
                // from its CalActualFlowGPM, so these property names differ from their source
                // properties.
                DeviceFlowGPM = calItem.CalMeasuredPulses;
                ReferenceFlowGPM = calItem.CalActualFlowGPM;
                CalActualTemp = calItem.CalTemperature;
            }
        }
    }
}
