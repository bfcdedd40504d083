/*
 * Compares strings case-insensitively by invariant-culture rules, and hashes with the same
 * comparer so that strings it treats as equal also hash alike in dictionaries and sets.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace Diagnostic.Common.Util
{
    public class CustomStringComparer : IEqualityComparer<string>
    {
        #region Public Methods

        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
        }

        #endregion
    }
}
