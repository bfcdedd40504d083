/*
 * Builds display rows from a list of ILabelValue parameters. Each label is matched by name to a
 * field in dbMain. By label subtype and the field's pick list it becomes a date, time, pick or
 * text row, then gets its label, tooltip, write mode and field, awaits its value read and is
 * appended to items. The list is cleared first, the token is checked before each parameter, and a
 * failure on one label is logged so that the rest still load.
 */
using DiagnosticGui.Constants;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Menu;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DynamicData;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
   public class NetworkDataService : ConnectionAwareDataProvider<Diagnostic.Common.ViewModels.Abstract.ViewModelBase>
   {
      #region Constructor

      public NetworkDataService(IDataService dataService, IContainerProvider container)
         : base(dataService, container)
      {
      }

      #endregion Constructor

      /// <summary>
      /// StartNew with an async lambda is unwrapped, so callers see completion only after
      /// the values are read.
      /// </summary>
      protected override Task OnLoadData(object[] parameters, CancellationToken token) => Task.Factory.StartNew(async () =>
      {
         // A single parameter adds nothing and does not even clear the existing rows.
         if (parameters.Length > 1)
         {
            this.items.Clear();
            // Parameters that are not ILabelValue are skipped without a log entry.
            foreach (object i in parameters)
            {
               if (token.IsCancellationRequested)
               {
                  break;
               }

               try
               {
                  LabelTextInputViewModel labelViewModel = null;
                  if (i is ILabelValue labelValue)
                  {

                     // A label matches the first field whose original name equals its Value (for a
                     // date or time, its first name). A label with no match adds nothing.
                     var dataField = this.DataService.Database.dbMain.FirstOrDefault(x => x.Value.strNameOriginal.Equals((labelValue.Value as Tuple<string, string, string>)?.Item1 ?? labelValue.Value)).Value;
                     // string.Equals(object) is true only for an equal string, so a label whose
                     // Value is neither a string nor a three-string tuple never matches a field.
                     if (dataField != null)
                     {


                        // Date and time labels are tested before the pick list, so they win even
                        // when the field has one.
                        if (i is LabelDate labelDate)
                        {
                           labelViewModel = this.Container.Resolve<LabelDateTimeViewModel>();
                           // If Value is not a three-string tuple, the row still gets the common
                           // settings below but no attribute names and no Init call.
                           if (labelViewModel is LabelDateTimeViewModel labelDateTimeViewModel && labelDate.Value is Tuple<string, string, string> value)
                           {
                              labelDateTimeViewModel.YearAttribute = value.Item1;
                              labelDateTimeViewModel.MonthAttribute = value.Item2;
                              labelDateTimeViewModel.DayAttribute = value.Item3;
                              labelDateTimeViewModel.Init();
                           }
                        }
                        else if (i is LabelTime labelTime)
                        {
                           labelViewModel = this.Container.Resolve<LabelDateTimeViewModel>();
                           if (labelViewModel is LabelDateTimeViewModel labelDateTimeViewModel && labelTime.Value is Tuple<string, string, string> value)
                           {
                              labelDateTimeViewModel.HourAttribute = value.Item1;
                              labelDateTimeViewModel.MinuteAttribute = value.Item2;
                              labelDateTimeViewModel.SecondAttribute = value.Item3;
                              // IsTime is what tells the shared date-time row to treat its three
                              // attributes as a time rather than a date.
                              labelDateTimeViewModel.IsTime = true;
                              labelDateTimeViewModel.Init();
                           }
                        }
                        else if (dataField.cPickList != null)
                        {
                           var pickList = dataField.cPickList;
                           var values = new List<LabelValueViewModel>();
                           labelViewModel = this.Container.Resolve<LabelPickInputViewModel>();
                           for (var j = 0; j < pickList.Values.Count; j++)
                           {
                              var item = this.Container.Resolve<LabelValueViewModel>();
                              item.ItemLabel = pickList.Descriptions[j];
                              item.ItemValue = pickList.Values[j];
                              values.Add(item);
                           }
                           (labelViewModel as LabelPickInputViewModel).InitValues(values);
                           labelViewModel.AttributeName = dataField.strNameOriginal;
                           // Only READ_WRITE leaves the row editable; every other permission makes
                           // it read-only. Date and time rows get neither this nor AttributeName
                           // here.
                           labelViewModel.IsReadOnly = dataField.ePermission == AttributeFieldPermission.READ_WRITE ? false : true;
                        }
                        else
                        {
                           labelViewModel = this.Container.Resolve<LabelTextInputViewModel>();
                           labelViewModel.AttributeName = dataField.strNameOriginal;
                           labelViewModel.IsReadOnly = dataField.ePermission == AttributeFieldPermission.READ_WRITE ? false : true;
                        }

                        labelViewModel.Name = labelValue.Label;
                        labelViewModel.ToolTip = labelValue.ToolTip;
                        labelViewModel.WriteOnly = dataField.writeMode;
                        labelViewModel.DataField = dataField;
                        // The value is read before InitSelectedValue so that a pick row can select
                        // the entry matching the value.
                        await labelViewModel.ReadValue();
                        (labelViewModel as LabelPickInputViewModel)?.InitSelectedValue();
                        this.items.Add(labelViewModel);
                     }

                  }
               }
               catch (Exception ex)
               {
                  // Catching inside the loop limits a failure to this parameter; the loop
                  // continues with the next one.
                  LogFile.LogError(nameof(OnLoadData), ex.Message, ex);
               }
            }
         }
      }, token).Unwrap();
   }
}
