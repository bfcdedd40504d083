using Diagnostic.Common.Constants;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Menu;
using DynamicData;
using Prism.Ioc;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
   /// <summary>
   /// Provider of RegexFilteredViewModel: lists the attributes whose original names match the
   /// pattern given to Load, each read once.
   /// </summary>
   public class RegexFilteredDataService : ConnectionAwareDataProvider<LabelTextInputViewModel>
   {
      public RegexFilteredDataService(IDataService dataService, IContainerProvider container)
         : base(dataService, container)
      {
      }

      /// <summary>
      /// The first parameter must be the pattern string; any other shape leaves the items
      /// unchanged. The match is not anchored, so it can occur anywhere in the name.
      /// </summary>
      protected override Task OnLoadData(object[] parameters, CancellationToken token) => Task.Run(async () =>
      {
         if (parameters.Length > 0 && parameters[0] is string pattern)
         {
            this.items.Clear();
            var fields = this.DataService.Database.dbMain.Select(x => x.Value)
               .Where(x => Regex.IsMatch(x.strNameOriginal, pattern)).ToArray();

            foreach (var item in fields)
            {
               if (token.IsCancellationRequested)
               {
                  break;
               }

               LabelTextInputViewModel viewModel;
               if (item.cPickList != null)
               {
                  viewModel = this.Container.Resolve<LabelPickInputViewModel>();
                  var values = new List<LabelValueViewModel>();
                  for (var j = 0; j < item.cPickList.Values.Count; j++)
                  {
                     values.Add(new LabelValueViewModel
                     {
                        ItemLabel = item.cPickList.Descriptions[j],
                        ItemValue = item.cPickList.Values[j]
                     });
                  }
                  (viewModel as LabelPickInputViewModel)?.InitValues(values);
               }
               else
               {
                  viewModel = this.Container.Resolve<LabelTextInputViewModel>();
               }

               viewModel.Name = item.strNameOriginal;
               viewModel.AttributeName = item.strNameOriginal;
               viewModel.DataField = item;
               viewModel.IsReadOnly = item.ePermission == AttributeFieldPermission.READ_ONLY;
               await viewModel.ReadValue();
               (viewModel as LabelPickInputViewModel)?.InitSelectedValue();
               this.items.Add(viewModel);
            }
         }
      }, token);
   }
}
