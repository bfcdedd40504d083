using Diagnostic.Common.Data;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Constants;
using Prism.Events;
using Prism.Ioc;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Shows the attributes of class 163, instance 0, laid out in columns of 20 entries each.
    /// </summary>
    public class EnergyViewModel : ViewModels.Menu.PoolingFilteredViewModel<ViewModels.Menu.FilteredViewModel>
    {
        protected override string CategoryName => "Column";

        private int[] classIds = new [] {163};
        private int[] instanceIds = new int[1] {0};

        public EnergyViewModel(IContainerProvider container, IDataService dataService, IEventAggregator eventAggregator) : base(container, dataService, eventAggregator)
        {
            EntriesPerColumns = 20;
        }

        protected override void ConfigureCategory(ViewModels.Menu.FilteredViewModel categoryViewModel, int columnIndex)
        {
            categoryViewModel.ClassIds = classIds;
            categoryViewModel.InstanceIds = instanceIds;
            // Each column gets its own attribute set, chosen by its index.
            categoryViewModel.AttributeIds = GetAttributeId(columnIndex);
        }

        protected override bool FilterData(DataField dataField)
        {
            // Keeps only class 163 attributes with an ID of 100 or more.
            return dataField.cIDList.ClassID == 163 && dataField.cIDList.AttributeID > 99;
        }
    }
}
