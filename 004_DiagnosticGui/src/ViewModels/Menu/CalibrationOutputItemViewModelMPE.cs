/*
 * Holds one calibration point's measured output values as bindable text, with property names that
 * match the CalibrationItemOutput fields they are copied from.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    public class CalibrationOutputItemViewModelMPE : BindableBase
    {
        private string point;
        private string measuredtimesec;
        private string measuredpulses;
        private string actualflowgpm;
        private string actualtemp;

        public string CalPoint
        {
            get => point;
            // CalPoint is assigned once in the constructor and raises no change notification.
            private set => point = value;
        }

        public string CalMeasuredTimeSec
        {
            get => measuredtimesec;
            set => SetProperty(ref measuredtimesec, value);
        }

        public string CalMeasuredPulses
        {
            get => measuredpulses;
            set => SetProperty(ref measuredpulses, value);
        }

        public string CalActualFlowGPM
        {
            get => actualflowgpm;
            set => SetProperty(ref actualflowgpm, value);
        }

        public string CalActualTemp
        {
            get => actualtemp;
            set => SetProperty(ref actualtemp, value);
        }

        public CalibrationOutputItemViewModelMPE(ICalibrationItem calibrationItem)
        {
            CalPoint = calibrationItem.CalPoint;
            // Measured time, pulses, flow and temperature are filled only from a
            // CalibrationItemOutput; for any other item they stay null.
            if (calibrationItem is CalibrationItemOutput calItem)
            {
                CalMeasuredTimeSec = calItem.CalMeasuredTimeSec;
                // Pulses and actual flow keep their own properties here, unlike
                // CalibrationOutputItemViewModel, which shows them under device and reference flow
                // names.
                CalMeasuredPulses = calItem.CalMeasuredPulses;
                CalActualFlowGPM = calItem.CalActualFlowGPM;
                CalActualTemp = calItem.CalTemperature;
            }
        }
    }
}
