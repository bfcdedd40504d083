/*
 * Holds and changes the current user access level; ProcessAccessLevel returns success as a bool,
 * updates the levels passed by ref and returns its errors in an out list.
 */
using System.Collections.Generic;

using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IAccessLevelService
    {
        UserInterfaceAccessLevel CurrentAccess { get; }

        bool ProcessAccessLevel(string stringAttributeNameCIA, ref string sSourceAccessLevels, ref string[] saOutputAccessLevels, string stringCallerFunction, out List<string> lsErrors);

        void ChangeAccessLevel(UserInterfaceAccessLevel accessLevel);
    }
}
