using Diagnostic.Common.Constants;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// The device's last completed manufacturing step and its label.
    /// </summary>
    public class ManufacturingDetailsViewModel : BindableBase, IManufacturingDetails
    {
        public string Label { get => label; set => SetProperty(ref label, value); }

        public ManufacturingSteps CompleteStep { get => completeStep; set => SetProperty(ref completeStep, value); }

        private string label = string.Empty;
        private ManufacturingSteps completeStep;
    }
}
