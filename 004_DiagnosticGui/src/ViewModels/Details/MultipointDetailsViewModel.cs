using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Multipoint calibration settings saved under "Multipoint".
    /// </summary>
    public class MultipointDetailsViewModel : BindableBase, IStoreValues
    {
        [Ignore]
        public string Section => "Multipoint";
    }
}
