/*
 * A reactive list of text-input rows selected by marker strings. Load passes the five markers and
 * then the ForceReadOnly flag to the data provider, used as a loader, and ignores its own
 * parameters. DataValues exposes the provider-filled Values as input displays.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DiagnosticGui.ViewModels.Abstract;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
using Diagnostic.Common.ViewModels.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Constants;

namespace DiagnosticGui.ViewModels.Menu
{
    public class PatternFilteredViewModel : ReactiveDataViewModel<LabelTextInputViewModel>, IPatternFilteredDataViewModel, ILoader
    {
        public string Name { get; set; }

        public string TypeMarker { get; set; }

        public string ObjectMarker { get; set; }

        public string NameMarker { get; set; }

        public string ValueMarker { get; set; }

        public string DescriptionMarker { get; set; }

        public bool ForceReadOnly { get; set; }

        /// <summary>
        /// Fixed at Low for every instance.
        /// </summary>
        public LoadPriority Priority => LoadPriority.Low;

        /// <summary>
        /// The same Values collection, seen through the IInputDataDisplay interface, so rows added
        /// by the provider appear here too.
        /// </summary>
        public IEnumerable<IInputDataDisplay> DataValues => Values;

        /// <summary>
        /// Null when the provider is not an ILoader, and Load then throws.
        /// </summary>
        protected ILoader Loader => DataProvider as ILoader;

        public PatternFilteredViewModel(IDataProvider<LabelTextInputViewModel> dataProvider) : base(dataProvider)
        {
        }
        
        public Task Load(params object[] parameters)
        {
            return Loader.Load(TypeMarker, ObjectMarker, NameMarker, ValueMarker, DescriptionMarker, ForceReadOnly);
        }
    }
}
