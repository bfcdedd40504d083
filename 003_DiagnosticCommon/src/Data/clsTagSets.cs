using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Parses the TagSets cell of an attribute row: tag names separated by ';' or ',', for example
    /// "DBTest1;csvFileHeader". A tag is letters, digits and '_' only. Problems are returned as
    /// messages instead of being thrown, as clsWriteState.ProcessWriteState does.
    /// </summary>
    public static class clsTagSets
    {
        private static readonly char[] Separators = { ';', ',' };
        private static readonly Regex ValidTag = new Regex("^[A-Za-z0-9_]+$");

        /// <summary>
        /// Fills saTagSets with the valid tags in cell order, without repeats and without empty
        /// entries, so "a;;b;" gives { "a", "b" }. A cell holding only white space is cleaned to
        /// "" (no tags). A tag with any other character, such as "Live Data", is reported and left
        /// out. Returns true when there was nothing to report; saTagSets is never null afterwards.
        /// </summary>
        public static bool ProcessTagSet(string AttributeNameCIA, ref string SourceTagSets, ref string[] saTagSets, string CallingFunction, out List<string> lsErrors)
        {
            lsErrors = new List<string>();
            saTagSets = new string[0];

            try
            {
                if (SourceTagSets.Trim().Length == 0)
                {
                    SourceTagSets = string.Empty;
                    return true;
                }

                List<string> tags = new List<string>();
                foreach (string part in SourceTagSets.Split(Separators))
                {
                    string tag = part.Trim();
                    if (tag.Length == 0 || tags.Contains(tag))
                    {
                        continue;
                    }

                    if (ValidTag.IsMatch(tag))
                    {
                        tags.Add(tag);
                    }
                    else
                    {
                        lsErrors.Add(CallingFunction + ", Attribute '" + AttributeNameCIA + "' TagSet '" + tag + "' is invalid: use letters, digits and '_' only, separated by ';'.");
                    }
                }

                saTagSets = tags.ToArray();
            }
            catch (Exception ex)
            {
                lsErrors.Add(CallingFunction + ", Attribute '" + AttributeNameCIA + "' Error Processing TagSets '" + SourceTagSets + "': " + ex.Message);
            }

            return lsErrors.Count == 0;
        }
    }
}
