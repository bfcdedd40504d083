using System;
using System.Collections.Generic;
using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Resolves the PickList cell of an attribute row against the loaded pick lists, and builds
    /// the captions shown for a pick-list value. Problems are returned as messages instead of
    /// being thrown, as clsWriteState.ProcessWriteState does.
    /// </summary>
    public static class clsPickLists
    {
        /// <summary>
        /// The cell names a pick list; the lookup ignores case and surrounding spaces. A blank
        /// cell means the attribute has no pick list: cPickList is null and the result true (a
        /// cell of only white space is cleaned to ""). A name that is not loaded is reported,
        /// leaves cPickList null and returns false.
        /// </summary>
        public static bool ProcessPickList(Dictionary<string, PickList> dbPickLists, string AttributeNameCIA, ref string SourcePickList, ref PickList cPickList, string CallingFunction, out List<string> lsErrors)
        {
            lsErrors = new List<string>();
            cPickList = null;

            try
            {
                if (SourcePickList.Trim().Length == 0)
                {
                    SourcePickList = string.Empty;
                    return true;
                }

                if (dbPickLists.TryGetValue(SourcePickList.Trim().ToLower(), out PickList pickList))
                {
                    cPickList = pickList;
                    return true;
                }

                lsErrors.Add(CallingFunction + ", Attribute '" + AttributeNameCIA + "' PickList '" + SourcePickList + "' is not a loaded PickList.");
            }
            catch (Exception ex)
            {
                lsErrors.Add(CallingFunction + ", Attribute '" + AttributeNameCIA + "' Error Processing PickList '" + SourcePickList + "': " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Looks up the description and abbreviation of a value in the attribute's pick list.
        /// False with the reason in stringError when the attribute has no loaded pick list or the
        /// value is not in it; description and abbreviation are then empty.
        /// </summary>
        public static bool GetDescriptionAbbreviationForPickListAttributeValue(string stringAttribute, string stringValue, clsCSVDatabase database, out string stringDescription, out string stringAbbreviation, out string stringError)
        {
            stringDescription = string.Empty;
            stringAbbreviation = string.Empty;

            if (!database.GetPickListNameForAttribute(stringAttribute, out string pickListName, out stringError))
            {
                return false;
            }

            return database.PickListAbbreviationAndDescriptionForValue(stringAttribute, pickListName, stringValue, out stringDescription, out stringAbbreviation, out stringError);
        }

        /// <summary>
        /// The caption of a pick-list value in the given format, for example value "2",
        /// abbreviation "OK" and description "Zero Complete" give "2: OK - Zero Complete" for
        /// VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION.
        /// </summary>
        public static string GetCaptionBasedOnFormat(string stringAttribute, string stringValue, string stringDescription, string stringAbbreviation, PickListLabelCaptionFormat eFormat)
        {
            switch (eFormat)
            {
                case PickListLabelCaptionFormat.VALUE_MINUS_ABBREVIATION:
                    return stringValue + " - " + stringAbbreviation;
                case PickListLabelCaptionFormat.VALUE_MINUS_DESCRIPTION:
                    return stringValue + " - " + stringDescription;
                case PickListLabelCaptionFormat.ABBREVIATION:
                    return stringAbbreviation;
                case PickListLabelCaptionFormat.DESCRIPTION:
                    return stringDescription;
                case PickListLabelCaptionFormat.VALUE_COLON_ABBREVIATION_MINUS_DESCRIPTION:
                    return stringValue + ": " + stringAbbreviation + " - " + stringDescription;
                case PickListLabelCaptionFormat.ABBREVIATION_MINUS_DESCRIPTION:
                    return stringAbbreviation + " - " + stringDescription;
                case PickListLabelCaptionFormat.VALUE:
                default:
                    return stringValue;
            }
        }
    }
}
