/*
 * Fills a pick-input view model with the allowed values for one device attribute, taken from the
 * pick lists in the CSV database. The pick list name comes either from the optional item passed in
 * or from the database's mapping for the attribute. Each pick list entry becomes a label/value
 * item whose label is its description, and the view model is then given these items and a selected
 * value. Failures are logged and not thrown.
 */
using Diagnostic.Common;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using DiagnosticGui.ViewModels.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DiagnosticGui
{
    /// <summary>
    /// Having trouble with grouping and HeaderValuePair<> types from the clsCSVDatabase classes.
    /// Having trouble discerning between UnChecked and NoSelect.  Keeping this simple for now until 
    /// we find a better way.  The combo box should not be a control on the UserControl, should be in CSV database.
    /// </summary>
    static public class ComboBoxFunctions
    {
        /// <summary>
        /// Returns the text after the first colon, skipping the colon and the space after it: "3:
        /// Fast" gives "Fast". A string with no colon, or one starting with a colon, is returned
        /// unchanged.
        /// </summary>
        static private string stripEnumfromPickList(string fullString)
        {
            string strValue = "";
            int index = fullString.IndexOf(":");
            if (index > 0)
            {
                strValue = fullString.Substring(index + 2, fullString.Length - (index + 2));
            }
            else
            {
                strValue = fullString;
            }
            return strValue;
        }

        static public void PopulateAvailableAttributeComboBoxList(string attribute,
            LabelPickInputViewModel viewModel,
            clsCSVDatabase csv, string optionalPickeditem = "")
        {
            string strFunctionName = MethodBase.GetCurrentMethod().Name;
            bool bFlag = true;
            try
            {
                string strErrorMessage = "";
                string picklistname = "";
            List<LabelValueViewModel> lstTempvalues = new List<LabelValueViewModel>();

                viewModel.AttributeName = attribute;
                // With a null or unloaded database, only AttributeName is set, and nothing is
                // logged.
                if (null != csv && csv.IsLoaded)
                {
                    if (optionalPickeditem.Length > 2)
                    {
                        string PickListItem = stripEnumfromPickList(optionalPickeditem);
                        // A passed item longer than two characters names the list directly: "Baud
                        // Rate" becomes "BaudRateList".
                        picklistname = (optionalPickeditem + "List").Replace(" ", "");
                    }
                    else if (false == csv.GetPickListNameForAttribute(attribute, out picklistname, out strErrorMessage))
                    {
                        // A failed lookup clears bFlag, so the view model gets no values.
                        LogFile.LogWarning(strFunctionName, "Unable to generate PickListName for " + attribute + ", Error: " + strErrorMessage);
                        bFlag = false;
                    }
                    if (true == bFlag)
                    {
                        // Pick lists are looked up by the lowercased name, so "BaudRateList" is
                        // found under "baudratelist".
                        if (true == csv.dbPickLists.ContainsKey(picklistname.ToLower()))
                        {
                            PickList picklist = csv.dbPickLists[picklistname.ToLower()];
                            for (int i = 0; i < picklist.Values.Count; i++)
                            {
                                // Descriptions is read at the same index as Values, so it needs at
                                // least as many entries. The "value: description" text is stripped
                                // back to the description, so "2: Slow" becomes "Slow".
                                string pickListItem = picklist.Values[i] + ": " + picklist.Descriptions[i];

                                LabelValueViewModel newItem = new LabelValueViewModel()
                                {
                                    AttributeName = attribute,
                                    ItemValue = picklist.Values[i],
                                    ItemLabel = stripEnumfromPickList(pickListItem)
                                };

                                lstTempvalues.Add(newItem);
                            }
                            viewModel.InitValues(lstTempvalues);
                            viewModel.InitSelectedValue();
                        }
                        else
                        {
                            string strMessage = "Error Initializing some items";
                            LogFile.LogError(strFunctionName, strMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a short Descriptions list, ends here, so the
                // view model may stay partly set.
                string strMessage = "Error Initializing items for: " + attribute;
                LogFile.LogError(strFunctionName, strMessage, ex);
            }
        }
    }
}
