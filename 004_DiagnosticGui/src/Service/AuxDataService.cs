/*
 * Loads one view model for each aux database entry whose class ID and instance ID both appear in
 * the two byte arrays passed as load parameters, reading each value before adding it to items.
 */
using DynamicData;
using DynamicData.Binding;
using Prism.Ioc;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.Service
{
    public class AuxDataService : Diagnostic.Common.Services.Abstract.DataProviderBase<LabelTextInputViewModel>
    {
        public AuxDataService(IDataService dataService, IContainerProvider container) : base(dataService, container)
        {
        }

        protected override Task OnLoadData(object[] parameters, CancellationToken token)
        {
            Task task = Task.Run(async () =>
            {
                // With fewer than two parameters, or ones that aren't byte arrays, items stays
                // unchanged.
                if (parameters.Length > 1 && parameters[0] is byte[] classes && parameters[1] is byte[] instances)
                {
                    items.Clear();

                    var list = DataService.Database.dbAux.Where(x => classes.Contains(x.Value.cIDList.ClassID) && instances.Contains(x.Value.cIDList.InstanceID));

                    foreach (var item in list)
                    {
                        // Stopping here keeps models already added, so items may be partial.
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        var model = Container.Resolve<LabelTextInputViewModel>();
                        model.Name = item.Value.strNameOriginal;
                        model.AttributeName = item.Value.strNameOriginal;
                        // Entries with class ID 8 are read-only.
                        model.IsReadOnly = item.Value.cIDList.ClassID == 8;
                        model.DataField = item.Value;
                        // Awaited first, so items only ever gets models whose value read has
                        // finished.
                        await model.ReadValue();
                        items.Add(model);
                    }
                }
            }, token);

            return task;
        }
    }
}
