/*
 * Shows pooled, filtered data for class 163, instance 0, limited to attribute IDs 100 to 120 and
 * laid out seven entries per column. After each navigation, every data value's unit is set to
 * "L/M".
 */
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.ViewModels
{
    public class Sys1000EnergyViewModel : PoolingFilteredViewModel<FilteredViewModel>
    {
        /// <summary>
        /// The same class and instance IDs are shared by every column; only the attribute IDs vary
        /// per column.
        /// </summary>
        private int[] classIds =
        {
            163
        };

        private int[] instanceIds =
        {
            0
        };

        public Sys1000EnergyViewModel(IContainerProvider container,
            IDataService dataService,
            IEventAggregator eventAggregator) : base(container, dataService, eventAggregator)
        {
            EntriesPerColumns = 7;
        }

        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            await base.OnNavigated(context, token);

            // Units are set after the base navigation, and every data value is assumed to be an
            // `IInputDataDisplay`.
            foreach (var category in Categories)
            {
                foreach (IInputDataDisplay data in category.DataValues)
                {
                    data.Unit = "L/M";
                }
            }
        }

        protected override void ConfigureCategory(FilteredViewModel categoryViewModel, int columnIndex)
        {
            categoryViewModel.ClassIds = classIds;
            categoryViewModel.InstanceIds = instanceIds;
            categoryViewModel.AttributeIds = GetAttributeId(columnIndex);
        }

        protected override bool FilterData(Diagnostic.Common.Data.DataField dataField)
        {
            // Both bounds are inclusive: attribute 120 passes, 121 does not.
            return dataField.cIDList.ClassID == 163 &&
                dataField.cIDList.AttributeID >= 100 && dataField.cIDList.AttributeID <= 120;
        }
    }
}
