/*
 * Fills the shared items list with editable rows for database fields. A field must match the given
 * class, instance and attribute id arrays and, optionally, a caller's predicate. The values of
 * dbMain are filtered lazily through OnFilterData. Each match becomes a row through
 * CreateViewModel, which picks a pick or text row, sets name, field and permission, and awaits the
 * field's value read. Rows are added one at a time in enumeration order, and the token is checked
 * before each one.
 */
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DynamicData;
using Prism.Ioc;
using Prism.Unity;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Unity;

namespace DiagnosticGui.Service
{
   public class FilteredDataService : ConnectionAwareDataProvider<DiagnosticGui.ViewModels.Menu.LabelTextInputViewModel>
   {
      #region Constructor

      public FilteredDataService(IDataService dataService, IContainerProvider container)
         : base(dataService, container)
      {
      }

      #endregion Constructor

      /// <summary>
      /// Task.Run with an async lambda returns the inner task, so the caller sees completion only
      /// after the last row's value has been read.
      /// </summary>
      protected override Task OnLoadData(object[] parameters, CancellationToken token) => Task.Run(async () =>
      {
         // The parameters must be class, instance and attribute id arrays, in that order, and
         // may add a field test (FilteredViewModel.Filter). Any other shape leaves the items
         // unchanged.
         if (parameters.Length > 2)
         {
            if (parameters[0] is int[] classIds && parameters[1] is int[] instanceIds && parameters[2] is int[] attributeIds)
            {
               // The list is cleared before the query runs, so a cancelled load leaves only the
               // rows added so far.
               this.items.Clear();
               // A fourth parameter of any other type gives a null filter, which lets every
               // id-matched field through.
               var filter = parameters.Length > 3 ? parameters[3] as Func<DataField, bool> : null;
               // The query is deferred: fields are tested only as the loop below pulls them, so a
               // break on cancellation also stops further filtering.
               var items = this.DataService.Database.dbMain.Select(x => x.Value).Where(x => this.OnFilterData(x, classIds, instanceIds, attributeIds) && (filter == null || filter(x)));

               using (var enumerator = items.GetEnumerator())
               {
                  while (enumerator.MoveNext())
                  {
                     var item = enumerator.Current;
                     if (token.IsCancellationRequested)
                     {
                        break;
                     }

                     this.items.Add(await CreateViewModel(item));
                  }
               }
            }
         }
      }, token);

      /// <summary>
      /// The row for one field: a pick row when it has a pick list, a text row otherwise, with its
      /// value read.
      /// </summary>
      protected async Task<DiagnosticGui.ViewModels.Menu.LabelTextInputViewModel> CreateViewModel(DataField item)
      {
         DiagnosticGui.ViewModels.Menu.LabelTextInputViewModel viewModel;
         if (item.cPickList != null)
         {
            viewModel = this.Container.Resolve<DiagnosticGui.ViewModels.Menu.LabelPickInputViewModel>();
            var values = new List<DiagnosticGui.ViewModels.Menu.LabelValueViewModel>();
            // Descriptions and Values are paired by index, so Descriptions must hold at least as
            // many entries as Values.
            for (var j = 0; j < item.cPickList.Values.Count; j++)
            {
               values.Add(new DiagnosticGui.ViewModels.Menu.LabelValueViewModel
               {
                  ItemLabel = item.cPickList.Descriptions[j],
                  ItemValue = item.cPickList.Values[j]
               });
            }
            (viewModel as DiagnosticGui.ViewModels.Menu.LabelPickInputViewModel)?.InitValues(values);
         }
         else
         {
            viewModel = this.Container.Resolve<DiagnosticGui.ViewModels.Menu.LabelTextInputViewModel>();
         }

         viewModel.Name = item.strNameOriginal;
         viewModel.AttributeName = item.strNameOriginal;
         viewModel.DataField = item;
         // Only READ_ONLY locks the row; any other permission leaves it editable.
         viewModel.IsReadOnly = item.ePermission == AttributeFieldPermission.READ_ONLY ? true : false;
         // The value is read before InitSelectedValue so that the pick row can select the entry
         // matching that value.
         await viewModel.ReadValue();
         (viewModel as DiagnosticGui.ViewModels.Menu.LabelPickInputViewModel)?.InitSelectedValue();
         return viewModel;
      }

      /// <summary>
      /// Each id array filters only when it is non-empty and its first element is not 0; otherwise
      /// that level matches anything. Example: classIds {0}, instanceIds {3, 4}, attributeIds {}
      /// passes a field with InstanceID 4 and returns true.
      /// </summary>
      protected bool OnFilterData(DataField currentItem, int[] classIds, int[] instanceIds, int[] attributeIds)
      {
         var found = false;

         if (classIds.Length > 0 && classIds[0] != 0)
         {
            found = classIds.Contains(currentItem.cIDList.ClassID);
            if (!found) return false;
         }

         if (instanceIds.Length > 0 && instanceIds[0] != 0)
         {
            found = instanceIds.Contains(currentItem.cIDList.InstanceID);
            if (!found) return false;
         }

         if (attributeIds.Length > 0 && attributeIds[0] != 0)
         {
            found = attributeIds.Contains(currentItem.cIDList.AttributeID);
            if (!found) return false;
         }

         // If no array was in use, found is still false, so no field matches when all three arrays
         // are empty or start with 0.
         return found;
      }


   }

}
