/*
 * A reactive list of text-input rows filtered by a pattern string. Load hands only Pattern to the
 * regex-filtered data service, reached through DataProvider cast to ILoader, and ignores its own
 * parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels.Abstract;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
using Diagnostic.Common.ViewModels.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Constants;

namespace DiagnosticGui.ViewModels.Menu
{
    public class RegexFilteredViewModel : ReactiveDataViewModel<LabelTextInputViewModel>, IRegexFilteredViewModel
    {
        public string Name { get; set; }

        public string Pattern { get; set; }

        public IEnumerable<IInputDataDisplay> DataValues { get; }

        public LoadPriority Priority => LoadPriority.Low;

        protected ILoader Loader => DataProvider as ILoader;

        public RegexFilteredViewModel(RegexFilteredDataService dataProvider) : base(dataProvider)
        {
            // A new empty list, separate from Values; nothing in this class adds to it.
            DataValues = new List<IInputDataDisplay>();
        }

        public Task Load(params object[] parameters)
        {
            return Loader.Load(Pattern);
        }
    }
}
