using System.Linq;
using Diagnostic.Common.Data;
using Diagnostic.Common.Util;
using DiagnosticGui.ViewModels.Abstract;
using Prism.Ioc;
using Diagnostic.Common.Services.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// Navigation card for one ICardFilter; each column gets a slice of the filter's instance IDs.
    /// </summary>
    public class CardNavCategoryViewModel : NavCategoryViewModel<FilteredViewModel>
    {
        private readonly ICardFilter filter;

        protected override string CategoryName { get; }

        public CardNavCategoryViewModel(ICardFilter filter, IContainerProvider container, IDataService dataService) : base(container, dataService)
        {
            this.filter = filter;

            CategoryName = filter.Name;
            EntriesPerColumns = filter.Count;
        }

        protected override void ConfigureCategory(FilteredViewModel categoryViewModel, int columnIndex)
        {
            categoryViewModel.ClassIds = filter.ClassIds;
            categoryViewModel.InstanceIds = GetInstanceIds(filter.InstanceIds, columnIndex);
            categoryViewModel.AttributeIds = GetAttributeId(columnIndex);
            // The column lists only its own share of the card's fields, in the order
            // GetColumnCount laid them out.
            categoryViewModel.Filter = DataService.Database.dbMain.Values.Where(filter.FilterData)
                .Skip(columnIndex * EntriesPerColumns).Take(EntriesPerColumns).ToArray().Contains;
        }

        protected override bool FilterData(DataField dataField) => filter.FilterData(dataField);

        /// <summary>
        /// Splits instanceIds into chunks of at least one, rounded up; with 7 IDs and 2 columns, take is
        /// 4, giving column 0 IDs 1–4 and column 1 IDs 5–7.
        /// </summary>
        protected int[] GetInstanceIds(int[] instanceIds, int columnIndex)
        {
            int take = (int)System.Math.Ceiling(((float)instanceIds.Length / ColumnsCount).Clamp(1, float.MaxValue));
            return instanceIds.Skip(columnIndex * take).Take(take).ToArray(); 
        }
    }
}
