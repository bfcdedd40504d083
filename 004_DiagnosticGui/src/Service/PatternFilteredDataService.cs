/*
 * Builds input view models from database fields whose original names match a regex made from type,
 * object and marker strings. OnLoadData runs on a worker task and collects the name, value and
 * description field groups. For each value field it resolves a pick-list or text view model from
 * the container. It takes the label and tooltip from the matching name and description fields,
 * sets the read-only state, reads the value and appends the model to the inherited items
 * collection. GetPattern builds the regex used for all three groups.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Menu;
using DynamicData;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace DiagnosticGui.Service
{
    public class PatternFilteredDataService : ConnectionAwareDataProvider<LabelTextInputViewModel>
    {
        public PatternFilteredDataService(IDataService dataService, IContainerProvider container) : base(dataService, container) { }

        protected override Task OnLoadData(object[] parameters, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                // Expects at least six parameters, in this order: type, object, name, value and
                // description markers, then a read-only flag. If any is missing or of the wrong
                // type, the task ends without touching items.
                if (parameters.Length > 5 &&
                parameters[0] is string typeMarker &&
                parameters[1] is string objectMarker &&
                parameters[2] is string nameMarker &&
                parameters[3] is string valueMarker &&
                parameters[4] is string descriptionMarker &&
                parameters[5] is bool readOnly)
                {
                    // Clears first, so a reload replaces the previous list instead of adding to
                    // it.
                    items.Clear();


                    // Regex.IsMatch searches anywhere in the name because the pattern is not
                    // anchored. The markers are inserted unescaped, so they act as regex
                    // fragments.
                    DataField[] dataFields = DataService.Database.dbMain.Select(x => x.Value).Where(x => Regex.IsMatch(x.strNameOriginal, GetPattern(typeMarker, objectMarker, nameMarker))).ToArray();
                    DataField[] dataValue = DataService.Database.dbMain.Select(x => x.Value).Where(x => Regex.IsMatch(x.strNameOriginal, GetPattern(typeMarker, objectMarker, valueMarker))).ToArray();
                    DataField[] dataDescription = DataService.Database.dbMain.Select(x => x.Value).Where(x => Regex.IsMatch(x.strNameOriginal, GetPattern(typeMarker, objectMarker, descriptionMarker))).ToArray();
                    // Only value fields produce view models; name and description fields are only
                    // looked up for them.
                    for (int i = 0; i < dataValue.Length; ++i)
                    {
                        DataField data = dataValue[i];
                        // Cancellation is checked between fields, and the models already added
                        // stay in items.
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        LabelTextInputViewModel vm;
                        if (data.cPickList is not null)
                        {
                            vm = Container.Resolve<LabelPickInputViewModel>();
                            List<LabelValueViewModel> pickList = new List<LabelValueViewModel>();
                            // Descriptions is read at the same index as Values, so it must hold at
                            // least as many entries.
                            for (int listIndex = 0; listIndex < data.cPickList.Values.Count; ++listIndex)
                            {
                                pickList.Add(new LabelValueViewModel()
                                {
                                    ItemLabel = data.cPickList.Descriptions[listIndex],
                                    ItemValue = data.cPickList.Values[listIndex]
                                });
                            }
                            (vm as LabelPickInputViewModel)?.InitValues(pickList);
                        }
                        else
                        {
                            vm = Container.Resolve<LabelTextInputViewModel>();
                        }

                        // For example, with value marker "VAL" and name marker "NAME",
                        // "T_OBJ_VAL3" becomes "T_OBJ_NAME3". Every occurrence of the value marker
                        // in the name is replaced.
                        string targetName = data.strNameOriginal.Replace(valueMarker, nameMarker);
                        DataField dataName = dataFields.FirstOrDefault(x => string.Equals(x.strNameOriginal, targetName));
                        // Besides finding the name field and reading it, this requires the loop
                        // index to be below the count of name fields. Otherwise the raw attribute
                        // name is used as the label.
                        if (i < dataFields.Length && dataName is not null && DataService.ReadAttribute(dataName, out clsDataContainer nameContainer, out ProtocolMsgType _))
                        {
                            vm.Name = nameContainer.PrintString(true);
                        }
                        else
                        {
                            vm.Name = data.strNameOriginal;
                        }

                        string targetDescription = data.strNameOriginal.Replace(valueMarker, descriptionMarker);
                        DataField dataDesc = dataDescription.FirstOrDefault(x => string.Equals(x.strNameOriginal, targetDescription));
                        // Same lookup as for the name. When it fails, the tooltip falls back to
                        // the raw attribute name.
                        if (i < dataDescription.Length && dataDesc is not null && DataService.ReadAttribute(dataDesc, out clsDataContainer descriptionContainer, out ProtocolMsgType _))
                        {
                            vm.ToolTip = descriptionContainer.PrintString(true);
                        }
                        else
                        {
                            vm.ToolTip = data.strNameOriginal;
                        }
                        vm.AttributeName = data.strNameOriginal;
                        vm.DataField = data;

                        // The caller's flag overrides per-field permissions; when it is false,
                        // only READ_ONLY fields are locked.
                        if (readOnly)
                        {
                            vm.IsReadOnly = true;
                        }
                        else
                        {
                            vm.IsReadOnly = (data.ePermission == AttributeFieldPermission.READ_ONLY);
                        }
                        // Each value is awaited before the next field starts, so fields are read
                        // one at a time. The read completes before the pick-list selection is set
                        // up.
                        await vm.ReadValue();

                        (vm as LabelPickInputViewModel)?.InitSelectedValue();

                        items.Add(vm);
                    }
                }
            }, token);

        }

        /// <summary>
        /// Keys become a regex alternation between the marker groups and a required run of digits.
        /// For example, type "T", object "O" and keys "N" and "V" give "(T)(O)(N|V)([0-9]+)". With
        /// no keys the middle group is empty and matches nothing.
        /// </summary>
        protected string GetPattern(string typeMarker, string objectMarker, params string[] keys)
        {
            string pattern = string.Empty;
            for (int i = 0; i < keys.Length; ++i)
            {
                if (i < keys.Length-1)
                {
                    pattern += $"{keys[i]}|";
                }
                else
                {
                    pattern += $"{keys[i]}";
                }
            }
            return $"({typeMarker})({objectMarker})({pattern})([0-9]+)";
        }

    }

}
