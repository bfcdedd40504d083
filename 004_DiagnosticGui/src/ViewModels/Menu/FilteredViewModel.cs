using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DiagnosticGui.Service;
using DiagnosticGui.ViewModels.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Constants;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// Lists the attributes with the given class, instance and attribute ids. Loading is handed to
    /// the data provider (FilteredDataService), which must implement ILoader; set the three id
    /// arrays before Load.
    /// </summary>
    public class FilteredViewModel : ReactiveDataViewModel<LabelTextInputViewModel>, IFilteredDataViewModel, ILoader
    {
        public string Name { get; set; }

        public int[] ClassIds { get; set; }

        public int[] InstanceIds { get; set; }

        public int[] AttributeIds { get; set; }

        /// <summary>
        /// When set, a field within the three ids is listed only if it passes this test too (a
        /// card's own set, which the ids cross into class x instance x attribute).
        /// </summary>
        public Func<DataField, bool> Filter { get; set; }

        public LoadPriority Priority => LoadPriority.Low;

        /// <summary>
        /// Exposes the same Values collection that the provider fills.
        /// </summary>
        public IEnumerable<IInputDataDisplay> DataValues => Values;

        protected ILoader Loader => DataProvider as ILoader;

        public FilteredViewModel(FilteredDataService dataProvider) : base(dataProvider)
        {
        }

        public Task Load(params object[] parameters)
        {
            return Loader.Load(ClassIds, InstanceIds, AttributeIds, Filter);
        }
    }
}
