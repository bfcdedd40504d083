/*
 * Holds the auxiliary input/output settings shown on a details page. Each pickable setting is a
 * LabelPickInputViewModel that the constructor builds with the shared data service and a device
 * attribute name. A few string values and their text brushes are plain bindable properties. Every
 * setter goes through Prism's SetProperty, so bound views are notified only when the stored value
 * changes. The pick inputs are null until the constructor has run, so nothing may read them before
 * it finishes.
 */
using DiagnosticGui.ViewModels.Menu;
using Prism.Events;
using Prism.Mvvm;
using Diagnostic.Common.Services.Abstract;
using System.Windows.Media;

namespace DiagnosticGui.ViewModels.Details
{
    public class AuxIODetailsViewModel : BindableBase
    {
        /// <summary>
        /// Pick inputs for the analog output, unit and damping settings. The constructor ties each
        /// one to a single device attribute through its AttributeName.
        /// </summary>
        LabelPickInputViewModel analogOutConfig;
        LabelPickInputViewModel flowRateUnits;
        LabelPickInputViewModel volumeUnits;
        LabelPickInputViewModel analogOutRange;
        LabelPickInputViewModel analogOutAlarmEnable;
        LabelPickInputViewModel analogOutDamping;
        /// <summary>
        /// Display values for the analog output maximum and the frequency output limits. Nothing in
        /// this class assigns them, so they stay null until a caller sets the property.
        /// </summary>
        string aoutmax1;
        string maxFreqOut;
        /// <summary>
        /// Text brushes paired with the display values above. The constructor starts all three at
        /// black.
        /// </summary>
        Brush maxFreqOutColor;
        Brush aOutMaxColor;
        string freqMaxFlowGPM;
        Brush freqMaxFlowGPMColor;

        /// <summary>
        /// Pick inputs for the three auxiliary digital outputs: pulse duration, output
        /// configuration and, in the region below, pulse scale factor. The suffixes 1 to 3 match
        /// the suffixes on their attribute names.
        /// </summary>
        LabelPickInputViewModel pulseDuration1;
        LabelPickInputViewModel pulseDuration2;
        LabelPickInputViewModel pulseDuration3;
        LabelPickInputViewModel dO1Config;
        LabelPickInputViewModel dO2Config;
        LabelPickInputViewModel dO3Config;

        #region [ScalePulse]
        LabelPickInputViewModel scalePulse1Config;
        LabelPickInputViewModel scalePulse2Config;
        LabelPickInputViewModel scalePulse3Config;
        #endregion
        /// <summary>
        /// Starts as an empty string rather than null, so a bound text box shows blank text.
        /// </summary>
        string meterFactorPPG;


        #region[Properties]

        /// <summary>
        /// Assigning a new instance replaces the whole pick input. SetProperty compares with the
        /// default equality comparer and raises PropertyChanged only when the new value differs
        /// from the stored one.
        /// </summary>
        public LabelPickInputViewModel AnalogOutConfig
        {
            get => analogOutConfig;
            set
            {
                SetProperty(ref analogOutConfig, value);
                
            }
        }
        public LabelPickInputViewModel FlowRateUnits { get => flowRateUnits; set => SetProperty(ref flowRateUnits, value); }
        public LabelPickInputViewModel VolumeUnits { get => volumeUnits; set => SetProperty(ref volumeUnits, value); }
        public LabelPickInputViewModel AnalogOutRange { get => analogOutRange; set => SetProperty(ref analogOutRange, value); }
        public LabelPickInputViewModel AnalogOutAlarmEnable { get => analogOutAlarmEnable; set => SetProperty(ref analogOutAlarmEnable, value); }
        public LabelPickInputViewModel AnalogOutDamping { get => analogOutDamping; set => SetProperty(ref analogOutDamping, value); }
        public string AOUTMax1 { get => aoutmax1; set => SetProperty(ref aoutmax1, value); }
        public string MaxFreqOut
        {
            get => maxFreqOut;
            set 
            {
                SetProperty(ref maxFreqOut, value);
                
            }
        }

        public Brush MaxFreqOutColor { get => maxFreqOutColor; set => SetProperty(ref maxFreqOutColor, value); }
        public Brush AOutMaxColor { get => aOutMaxColor; set => SetProperty(ref aOutMaxColor, value); }
        public string FreqMaxFlowGPM { get => freqMaxFlowGPM; set => SetProperty(ref freqMaxFlowGPM, value); }
        public Brush FreqMaxFlowGPMColor { get => freqMaxFlowGPMColor; set => SetProperty(ref freqMaxFlowGPMColor, value); }

        public LabelPickInputViewModel PulseDuration1 { get => pulseDuration1; set => SetProperty(ref pulseDuration1, value); }
        public LabelPickInputViewModel PulseDuration2 { get => pulseDuration2; set => SetProperty(ref pulseDuration2, value); }
        public LabelPickInputViewModel PulseDuration3 { get => pulseDuration3; set => SetProperty(ref pulseDuration3, value); }
        public LabelPickInputViewModel DO1Config { get => dO1Config; set => SetProperty(ref dO1Config, value); }
        public LabelPickInputViewModel DO2Config { get => dO2Config; set => SetProperty(ref dO2Config, value); }
        public LabelPickInputViewModel DO3Config { get => dO3Config; set => SetProperty(ref dO3Config, value); }

        public LabelPickInputViewModel ScalePulse1Config { get => scalePulse1Config; set => SetProperty(ref scalePulse1Config, value); }
        public LabelPickInputViewModel ScalePulse2Config { get => scalePulse2Config; set => SetProperty(ref scalePulse2Config, value); }
        public LabelPickInputViewModel ScalePulse3Config { get => scalePulse3Config; set => SetProperty(ref scalePulse3Config, value); }
        public string MeterFactorPPG { get => meterFactorPPG; set => SetProperty(ref meterFactorPPG, value); }
        #endregion[Properties]

        #region [Constructor]
        /// <summary>
        /// Intializes<see cref="AuxIODetailsViewModel"/>
        /// </summary>
        /// <param name="dataService"></param>

        public AuxIODetailsViewModel(IDataService dataService)
        {
            // The brushes are written to the fields directly and skip SetProperty. No view can be
            // bound to the object yet while it is still being built.
            maxFreqOutColor = Brushes.Black;
            freqMaxFlowGPMColor = Brushes.Black;
            aOutMaxColor = Brushes.Black;
            meterFactorPPG = "";

            // Each pick input shares the same data service and differs only in AttributeName,
            // which ties it to one device attribute. For example, PulseDuration2 is tied to
            // cfgAuxOutPulseDur2.
            PulseDuration1 = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseDur1" };
            PulseDuration2 = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseDur2" };
            PulseDuration3 = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseDur3" };
            DO1Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOut1" };
            ScalePulse1Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseFactor1" };

            DO2Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOut2" };
            ScalePulse2Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseFactor2" };
            DO3Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOut3" };
            ScalePulse3Config = new LabelPickInputViewModel(dataService) { AttributeName = "cfgAuxOutPulseFactor3" };

            // Property names and attribute names need not match: AnalogOutDamping is tied to
            // UserFilterSelection, and AnalogOutRange to AOUTSignalType1. To trace a setting to
            // the device, search by attribute name.
            AnalogOutConfig = new LabelPickInputViewModel(dataService) { AttributeName = "AOUTType1" };
            FlowRateUnits = new LabelPickInputViewModel(dataService) { AttributeName = "cfgFlowUnits" };
            VolumeUnits = new LabelPickInputViewModel(dataService) { AttributeName = "cfgVolumeUnits" };
            AnalogOutRange = new LabelPickInputViewModel(dataService) { AttributeName = "AOUTSignalType1" };
            AnalogOutAlarmEnable = new LabelPickInputViewModel(dataService) { AttributeName = "AOUTAlarmEnable1" };
            AnalogOutDamping = new LabelPickInputViewModel(dataService) { AttributeName = "UserFilterSelection" };
        }
        #endregion[Constructor]

    }
}
