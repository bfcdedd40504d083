using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using Prism.Services.Dialogs;

using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;

namespace Diagnostic.Common
{
    /// <summary>
    /// The clsConfig helpers that work on attribute IDs, the attribute database, the device link
    /// and the login dialog.
    /// </summary>
    public static partial class clsConfig
    {
        #region Attributes

        /// <summary>
        /// Text naming an attribute's class, instance and attribute IDs ("CIA 176.1.103"); it is
        /// also the key of the database's reverse lookup. "" for null.
        /// </summary>
        public static string GetDescriptionForIDList(clsIDList cIDList)
        {
            if (cIDList == null)
                return "";
            return "CIA " + cIDList;
        }

        /// <summary>
        /// The attribute name to read for AttributeName with the loaded database. The database
        /// holds only the attributes valid for the device's firmware version, so the name is taken
        /// as the database spells it; a name the database does not hold is returned unchanged.
        /// Label is the name to show for it.
        /// </summary>
        public static string GetAttributeNameBasedOnVersion(string AttributeName, string FirmwareVersion, clsCSVDatabase CSVDatabase, out string Label)
        {
            string name = AttributeName ?? "";
            Label = name;

            if (CSVDatabase != null && CSVDatabase.IsLoaded && CSVDatabase.dbMain != null &&
                CSVDatabase.dbMain.TryGetValue(name.ToLower(), out DataField field) && field != null)
            {
                name = field.strNameOriginal;
                Label = name;
            }
            else
            {
                LogFile.LogInfo(MethodBase.GetCurrentMethod().Name,
                                "Attribute '" + name + "' is not in the database for firmware '" + FirmwareVersion + "'", false, false);
            }

            return name;
        }

        #endregion

        #region Factory mode and login

        /// <summary>
        /// Turns factory mode on the device on (LoginNotLogout true) or off. Factory mode is only
        /// turned on at the FACTORY access level; turning it off is always allowed. The device is
        /// asked first, and nothing is written when it is already in the wanted state. Message
        /// tells why it failed ("" when there is nothing to report).
        /// </summary>
        public static bool DetectAndSetFactoryPassword(bool LoginNotLogout, ProgramAction Action, UserInterfaceAccessLevel AccessLevel,
            IDeviceCommunication Communication, clsCSVDatabase CSVDatabase, out string Message)
        {
            string function = MethodBase.GetCurrentMethod().Name;
            Message = "";

            try
            {
                if (Communication == null || !Communication.IsConnected)
                {
                    Message = Action + ": Device is not connected, factory mode not changed.";
                    return false;
                }

                if (CSVDatabase == null || !CSVDatabase.IsLoaded)
                {
                    Message = Action + ": No attribute database is loaded, factory mode not changed.";
                    return false;
                }

                if (LoginNotLogout && AccessLevel != UserInterfaceAccessLevel.FACTORY)
                {
                    Message = Action + ": Access level " + AccessLevel + " may not turn factory mode on.";
                    return false;
                }

                if (!Communication.ReadFactoryPassword(out bool factoryIsLoggedIn))
                {
                    Message = Action + ": Unable to read the factory mode state of the device.";
                    return false;
                }

                if (factoryIsLoggedIn == LoginNotLogout)
                {
                    LogFile.LogInfo(function, Action + ": Factory mode already " + (LoginNotLogout ? "ON" : "OFF") + ".");
                    return true;
                }

                if (!Communication.SetFactoryPassword_LoggedInState(LoginNotLogout, out string error))
                {
                    Message = Action + ": " + error;
                    return false;
                }

                LogFile.LogInfo(function, Action + ": Factory mode " + (LoginNotLogout ? "ON" : "OFF") + ".");
                return true;
            }
            catch (Exception ex)
            {
                Message = Action + ": " + GetErrorString(ex);
                LogFile.LogError(function, "Error setting factory mode " + (LoginNotLogout ? "ON" : "OFF"), ex);
                return false;
            }
        }

        /// <summary>
        /// Section of the settings file that holds the user accounts: key = user name, value =
        /// "LEVEL,sha256-hex-of-password".
        /// </summary>
        private const string UsersIniSection = "Users";

        /// <summary>
        /// Shows the Login dialog and checks the credentials entered. A user name that names an
        /// access level lower than or equal to the current one needs no stored account; any other
        /// user must have an account in the [Users] section of the settings file whose password
        /// hash matches. FoundAccessLevel gets the level of the accepted user. False when the
        /// dialog was cancelled or the credentials were refused.
        /// </summary>
        public static bool PromptForUserCredentials(IWindowService WindowService, ProgramAction Action, UserInterfaceAccessLevel CurrentAccessLevel,
            ref UserInterfaceAccessLevel FoundAccessLevel)
        {
            string function = MethodBase.GetCurrentMethod().Name;
            string userName = null, password = null;
            bool confirmed = false;

            WindowService.ShowDialog("LoginViewModel", new DialogParameters { { NavParams.Param, true } }, result =>
            {
                if (result != null && result.Result == ButtonResult.OK)
                {
                    confirmed = true;
                    userName = result.Parameters.GetValue<string>(NavParams.UserName);
                    password = result.Parameters.GetValue<string>(NavParams.Password);
                }
            });

            if (!confirmed || string.IsNullOrWhiteSpace(userName))
            {
                LogFile.LogInfo(function, Action + ": Login cancelled.");
                return false;
            }

            userName = userName.Trim();
            string account = ReadINIValue(UsersIniSection, userName, GetApplicationIniFilePath(), "");
            if (account.Length > 0)
            {
                string[] parts = account.Split(',');
                if (parts.Length == 2 && Enum.TryParse(parts[0].Trim(), true, out UserInterfaceAccessLevel accountLevel) &&
                    string.Equals(parts[1].Trim(), HashPassword(password), StringComparison.OrdinalIgnoreCase))
                {
                    FoundAccessLevel = accountLevel;
                    LogFile.LogInfo(function, Action + ": User '" + userName + "' logged in at " + accountLevel + ".");
                    return true;
                }
            }
            else if (Enum.TryParse(userName, true, out UserInterfaceAccessLevel namedLevel) &&
                     Enum.IsDefined(typeof(UserInterfaceAccessLevel), namedLevel) && namedLevel <= CurrentAccessLevel)
            {
                FoundAccessLevel = namedLevel;
                LogFile.LogInfo(function, Action + ": Access level set to " + namedLevel + ".");
                return true;
            }

            LogFile.LogWarning(function, Action + ": Login refused for user '" + userName + "'.", Display: true);
            return false;
        }

        private static string HashPassword(string Password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Password ?? ""));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        #endregion
    }
}
