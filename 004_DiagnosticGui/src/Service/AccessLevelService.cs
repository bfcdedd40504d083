using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Holds the user's access level (USER until a login changes it) and parses the access-level
    /// column of the attribute database: blank, or three entries separated by semicolons for
    /// USER;TECH;ADMIN, each blank, R or RW.
    /// </summary>
    public class AccessLevelService : IAccessLevelService
    {
        private static readonly string[] ValidEntries = { "", "R", "RW" };

        public UserInterfaceAccessLevel CurrentAccess { get; private set; } = UserInterfaceAccessLevel.USER;

        public void ChangeAccessLevel(UserInterfaceAccessLevel accessLevel)
        {
            CurrentAccess = accessLevel;
            LogFile.LogInfo("AccessLevel: " + CurrentAccess);
        }

        /// <summary>
        /// A blank source gives an empty array and is valid. A valid source gives its three
        /// entries, trimmed and in upper case, and is rewritten in that form. An invalid source
        /// gives an empty array and an error in lsErrors, so the attribute counts as wrongly set up
        /// and is neither read nor written through the access check.
        /// </summary>
        public bool ProcessAccessLevel(string stringAttributeNameCIA, ref string sSourceAccessLevels,
            ref string[] saOutputAccessLevels, string stringCallerFunction, out List<string> lsErrors)
        {
            lsErrors = new List<string>();
            saOutputAccessLevels = Array.Empty<string>();

            if (string.IsNullOrWhiteSpace(sSourceAccessLevels))
            {
                sSourceAccessLevels = string.Empty;
                return true;
            }

            string[] entries = sSourceAccessLevels.Split(';').Select(x => x.Trim().ToUpperInvariant()).ToArray();

            if (entries.Length != 3)
            {
                lsErrors.Add($"{stringCallerFunction}: {stringAttributeNameCIA}: AccessLevel '{sSourceAccessLevels}' " +
                             "must be blank or hold three values separated by two semicolons");
                return false;
            }

            string[] invalid = entries.Where(x => !ValidEntries.Contains(x)).ToArray();
            if (invalid.Length > 0)
            {
                lsErrors.Add($"{stringCallerFunction}: {stringAttributeNameCIA}: AccessLevel '{sSourceAccessLevels}' " +
                             $"has invalid value(s) '{string.Join("', '", invalid)}'; valid values are <blank>, R or RW");
                return false;
            }

            saOutputAccessLevels = entries;
            sSourceAccessLevels = string.Join(";", entries);
            return true;
        }
    }
}
