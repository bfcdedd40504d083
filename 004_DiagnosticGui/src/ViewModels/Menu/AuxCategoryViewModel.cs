using Diagnostic.Common.Loading;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels.Abstract;
using ReactiveUI;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// One group of the aux input/output page: the auxiliary attributes (classes 8 and 9) of the
    /// instances given, each with its current value, through its own AuxDataService.
    /// </summary>
    public class AuxCategoryViewModel : ReactiveDataViewModel<LabelTextInputViewModel>
    {
        /// <summary>
        /// The classes that make up the auxiliary set in the attribute database.
        /// </summary>
        private static readonly byte[] AuxClasses = { 8, 9 };

        private string name;
        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }

        public byte[] Instances { get; set; }

        public AuxCategoryViewModel(AuxDataService dataProvider) : base(dataProvider)
        {
        }

        /// <summary>
        /// Starts the provider's load without awaiting it; Instances must be set first.
        /// </summary>
        public void Load()
        {
            (DataProvider as ILoader)?.Load(AuxClasses, Instances);
        }
    }
}
