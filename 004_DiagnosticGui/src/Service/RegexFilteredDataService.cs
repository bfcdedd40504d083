using Diagnostic.Common.Services.Abstract;
using DynamicData;
using Prism.Ioc;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
   /// <summary>
   /// Provider of RegexFilteredViewModel: lists the attributes whose original names match the
   /// pattern given to Load, each read once, with FilteredDataService's rows.
   /// </summary>
   public class RegexFilteredDataService : FilteredDataService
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

               this.items.Add(await CreateViewModel(item));
            }
         }
      }, token);
   }
}
