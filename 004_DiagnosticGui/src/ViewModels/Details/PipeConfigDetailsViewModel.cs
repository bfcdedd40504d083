using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Pipe configuration read from and written to the device: the four pick lists and the pipe
    /// dimensions as the device prints them.
    /// </summary>
    public class PipeConfigDetailsViewModel : BindableBase
    {
        public PipeConfigDetailsViewModel(IDataService dataService)
        {
            PipeConfigurationType = new LabelPickInputViewModel(dataService) { AttributeName = "pipeconfigtype" };
            PipeMaterial = new LabelPickInputViewModel(dataService) { AttributeName = "pipestdmaterial" };
            PipeSchedule = new LabelPickInputViewModel(dataService) { AttributeName = "PipestdSchedule" };
            PipeSize = new LabelPickInputViewModel(dataService) { AttributeName = "Pipestdnominalsize" };
        }

        public LabelPickInputViewModel PipeConfigurationType { get; }

        public LabelPickInputViewModel PipeMaterial { get; }

        public LabelPickInputViewModel PipeSchedule { get; }

        public LabelPickInputViewModel PipeSize { get; }

        public bool IsStandardPipe { get => isStandardPipe; set => SetProperty(ref isStandardPipe, value); }

        public bool IsCustomPipe { get => isCustomPipe; set => SetProperty(ref isCustomPipe, value); }

        public bool IsFirstLoadfromDevice { get => isFirstLoadfromDevice; set => SetProperty(ref isFirstLoadfromDevice, value); }

        public bool PipeReadingPending { get => pipeReadingPending; set => SetProperty(ref pipeReadingPending, value); }

        public string ConfigTechName { get => configTechName; set => SetProperty(ref configTechName, value); }

        public string CustomPipeID { get => customPipeID; set => SetProperty(ref customPipeID, value); }

        public string CustomPipeOD { get => customPipeOD; set => SetProperty(ref customPipeOD, value); }

        public string GaugeLength { get => gaugeLength; set => SetProperty(ref gaugeLength, value); }

        public string MaxStackH { get => maxStackH; set => SetProperty(ref maxStackH, value); }

        public string MeterLength { get => meterLength; set => SetProperty(ref meterLength, value); }

        public string RemainingStem { get => remainingStem; set => SetProperty(ref remainingStem, value); }

        public string TableVelocityNum { get => tableVelocityNum; set => SetProperty(ref tableVelocityNum, value); }

        public string TableVelocityVer { get => tableVelocityVer; set => SetProperty(ref tableVelocityVer, value); }

        public string PipeConfigVer { get => pipeConfigVer; set => SetProperty(ref pipeConfigVer, value); }

        private bool isStandardPipe = true;
        private bool isCustomPipe;
        private bool isFirstLoadfromDevice = true;
        private bool pipeReadingPending;
        private string configTechName = string.Empty;
        private string customPipeID = string.Empty;
        private string customPipeOD = string.Empty;
        private string gaugeLength = string.Empty;
        private string maxStackH = string.Empty;
        private string meterLength = string.Empty;
        private string remainingStem = string.Empty;
        private string tableVelocityNum = string.Empty;
        private string tableVelocityVer = string.Empty;
        private string pipeConfigVer = string.Empty;
    }
}
