using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Prism.Services.Dialogs;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// The operator messages: each is written to the log and shown in a message box on the UI
    /// thread; the _YesNo ones (and ShowAndLogMessage asked with yesNo) return Yes or No, the
    /// others OK. The two selections open the "UserInputDataDialogViewModel" dialog with a list
    /// of items.
    /// </summary>
    public class UserMessageService : IUserMessageService
    {
        private const string Caption = "Diagnostic GUI";

        private readonly IWindowService windowService;

        public UserMessageService(IWindowService windowService)
        {
            this.windowService = windowService;
        }

        public IDialogResult PromptOperatorToConfirmRevertOfManufacturingStepComplete_YesNo(string CallingFunction, string PreviousStepDescription, string NewStepDescription)
        {
            return Ask(CallingFunction, "The Manufacturing Step Complete will go back" + Environment.NewLine + Environment.NewLine +
                                        "from: " + PreviousStepDescription + Environment.NewLine +
                                        "to: " + NewStepDescription + Environment.NewLine + Environment.NewLine +
                                        "Do you want to continue?", MessageBoxButton.YesNo);
        }

        public IDialogResult PromptOperatorToConfirmSkippingManufacturingSteps_YesNo(string CallingFunction, string PreviousStepDescription, string NewStepDescription)
        {
            return Ask(CallingFunction, "One or more Manufacturing Steps will be skipped" + Environment.NewLine + Environment.NewLine +
                                        "from: " + PreviousStepDescription + Environment.NewLine +
                                        "to: " + NewStepDescription + Environment.NewLine + Environment.NewLine +
                                        "Do you want to continue?", MessageBoxButton.YesNo);
        }

        public void ShowReloadAttributesDontExistError(string ImportLabel, string AttributeErrors, string File)
        {
            Ask(ImportLabel, "These Attributes in the file do not exist in the Attribute Database:" + Environment.NewLine +
                             AttributeErrors + Environment.NewLine + Environment.NewLine + "File: " + File, MessageBoxButton.OK);
        }

        public void ShowAccessLevelError(AccessLevelOperation eOperation, string sError, string sDescription, UserInterfaceAccessLevel eAccessLevel)
        {
            Ask(eOperation.ToString(), "AccessLevel '" + eAccessLevel + "' does not allow " + eOperation + ": " + sDescription +
                                       Environment.NewLine + Environment.NewLine + sError, MessageBoxButton.OK);
        }

        public void ShowUnstreamableError(string sDescription)
        {
            Ask("Streaming", "These Attributes cannot be streamed:" + Environment.NewLine + sDescription, MessageBoxButton.OK);
        }

        public void ShowWriteStateError(AccessLevelOperation eOperation, string sDescription, ManufacturingSteps eDeviceWriteState)
        {
            Ask(eOperation.ToString(), "Manufacturing state '" + eDeviceWriteState + "' does not allow " + eOperation + ": " +
                                       sDescription, MessageBoxButton.OK);
        }

        public IDialogResult ShowOneOrMoreAttributesInFileToLoadNotFoundContinue_YesNo(string sFile, int intNotFoundCount, string stringNotFound, FileTypeEnum eFileType)
        {
            return Ask(eFileType.ToString(), intNotFoundCount + " Attribute(s) in the file to load were not found:" + Environment.NewLine +
                                             stringNotFound + Environment.NewLine + Environment.NewLine + "File: " + sFile +
                                             Environment.NewLine + Environment.NewLine + "Do you want to continue?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowFileInUseAndCannotAccessRetry_YesNo(string sFile)
        {
            return Ask("File in use", "The file is in use and cannot be accessed:" + Environment.NewLine + sFile +
                                      Environment.NewLine + Environment.NewLine + "Close it and retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowUncaughtFailureToLoadAttributeDatabase(string sFile)
        {
            return Ask("Attribute Database", "Failure loading the Attribute Database:" + Environment.NewLine + sFile, MessageBoxButton.OK);
        }

        public IDialogResult ShowFileInUseAndCannotDeleteRetry_YesNo(string sFile)
        {
            return Ask("File in use", "The file is in use and cannot be deleted:" + Environment.NewLine + sFile +
                                      Environment.NewLine + Environment.NewLine + "Close it and retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowDeviceDetectedInsteadOfBootLoaderRetry_YesNo(DeviceType eDevice)
        {
            return Ask("Bootloader", "Device '" + eDevice + "' was detected instead of the Bootloader." + Environment.NewLine +
                                     Environment.NewLine + "Retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowMPEDetectedInsteadOfBootLoaderRetry_YesNo()
        {
            return Ask("Bootloader", "An MPE was detected instead of the Bootloader." + Environment.NewLine + Environment.NewLine +
                                     "Retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowBootloaderDetectedInsteadOfDeviceRetry_YesNo()
        {
            return Ask("Device", "The Bootloader was detected instead of the Device." + Environment.NewLine + Environment.NewLine +
                                 "Retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowUSBPortNotDetectedRetry_YesNo()
        {
            return Ask("USB", "No USB port was detected." + Environment.NewLine + Environment.NewLine + "Retry?", MessageBoxButton.YesNo);
        }

        /// <summary>
        /// The list shows "value: description" for each pick list entry; Cancel leaves the outputs
        /// empty and the index at -1.
        /// </summary>
        public IDialogResult DisplayPickListToSelect(PickList cPickList, int iCurrentSelectedIndex, string stringMessage, string stringHeader, out string stringSelectedValue, out int intSelectedIndex,
            out string stringSelectedFullDescription, out string stringSelectedAbbreviation, out string stringSelectedDescription)
        {
            stringSelectedValue = string.Empty;
            stringSelectedFullDescription = string.Empty;
            stringSelectedAbbreviation = string.Empty;
            stringSelectedDescription = string.Empty;
            intSelectedIndex = -1;

            var items = new List<string>();
            for (var i = 0; i < cPickList.Values.Count; i++)
            {
                items.Add(cPickList.Values[i] + ": " + cPickList.Descriptions[i]);
            }

            IDialogResult result = Select(stringHeader, stringMessage, items, iCurrentSelectedIndex, out int index);
            if (result.Result == ButtonResult.OK && index >= 0)
            {
                intSelectedIndex = index;
                stringSelectedValue = cPickList.Values[index];
                stringSelectedFullDescription = items[index];
                stringSelectedAbbreviation = cPickList.Abbreviations[index];
                stringSelectedDescription = cPickList.Descriptions[index];
            }

            return result;
        }

        /// <summary>
        /// Yes when a port was chosen; the short name is the part before ": " of the long name.
        /// </summary>
        public IDialogResult DisplayListOfCOMPortsToSelect(out string stringSelectedCOMPortShortName, out string stringSelectedCOMPortLongName)
        {
            stringSelectedCOMPortShortName = string.Empty;
            stringSelectedCOMPortLongName = string.Empty;

            COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out List<string> ports);

            IDialogResult result = Select("COM Port", "Select the COM port of the device:", ports, 0, out int index);
            if (result.Result != ButtonResult.OK || index < 0)
            {
                return new DialogResult(ButtonResult.No);
            }

            stringSelectedCOMPortLongName = ports[index];
            stringSelectedCOMPortShortName = ports[index].Split(':').First().Trim();
            return new DialogResult(ButtonResult.Yes);
        }

        public IDialogResult ShowUSBCommunicationsWriteTimeoutRetry_YesNo()
        {
            return Ask("USB", "USB communications write timeout." + Environment.NewLine + Environment.NewLine + "Retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult WarnUnableToLoadSourceFileCommandLineAutomation(string sSourceFile)
        {
            return Ask("Command Line", "Unable to load the source file for command line automation:" + Environment.NewLine + sSourceFile, MessageBoxButton.OK);
        }

        public IDialogResult ShowUnknownCommandLineArguments(string sCommandLineArgsPassed, string sCommandLineArgsValid)
        {
            return Ask("Command Line", "Unknown command line arguments:" + Environment.NewLine + sCommandLineArgsPassed + Environment.NewLine +
                                       Environment.NewLine + "Valid arguments:" + Environment.NewLine + sCommandLineArgsValid, MessageBoxButton.OK);
        }

        public IDialogResult WarnUnableToLoadDatabaseForCommandLineAutomation()
        {
            return Ask("Command Line", "Unable to load the Attribute Database for command line automation.", MessageBoxButton.OK);
        }

        public IDialogResult WarnUnableToDetectDeviceForCommandLineAutomation_YesNo()
        {
            return Ask("Command Line", "Unable to detect the device for command line automation." + Environment.NewLine + Environment.NewLine +
                                       "Retry?", MessageBoxButton.YesNo);
        }

        public IDialogResult ShowCommandLineStartsWithC(string sCommandLineArgsPassed)
        {
            return Ask("Command Line", "Command line arguments: " + sCommandLineArgsPassed, MessageBoxButton.OK);
        }

        public IDialogResult ShowFileDoesNotExist(string file, string head)
        {
            return Ask(head, "File does not exist:" + Environment.NewLine + file, MessageBoxButton.OK);
        }

        public IDialogResult ShowFolderDoesNotExist(string file, string head)
        {
            return Ask(head, "Folder does not exist:" + Environment.NewLine + file, MessageBoxButton.OK);
        }

        public IDialogResult ShowAndLogMessage(string message, string title, bool yesNo = false)
        {
            return Ask(title, message, yesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK);
        }

        public IDialogResult ShowBootloaderRequiresUpdateFSMToUpdate(string sBootLoaderVersion, string sSupportedString)
        {
            return Ask("Bootloader", "Bootloader version " + sBootLoaderVersion + " requires an update of the FSM first." + Environment.NewLine +
                                     sSupportedString, MessageBoxButton.OK);
        }

        public IDialogResult ShowBootloaderVersionNotSupported(string sBootLoaderVersion, string sSupportedString)
        {
            return Ask("Bootloader", "Bootloader version " + sBootLoaderVersion + " is not supported." + Environment.NewLine +
                                     sSupportedString, MessageBoxButton.OK);
        }

        public void ShowTerminalScriptPause(string ScriptPauseMessage)
        {
            Ask("Script Paused", ScriptPauseMessage + Environment.NewLine + Environment.NewLine + "Press OK to continue the script.", MessageBoxButton.OK);
        }

        #region Private Members

        private static IDialogResult Ask(string title, string message, MessageBoxButton buttons)
        {
            LogFile.LogWarning(title, message);

            MessageBoxResult answer = MessageBoxResult.None;
            // Callers run on worker threads as well, and a message box needs the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                answer = MessageBox.Show(message, Caption + ": " + title, buttons,
                    buttons == MessageBoxButton.OK ? MessageBoxImage.Information : MessageBoxImage.Question);
            });

            LogFile.LogInfo(title + ": " + answer);

            switch (answer)
            {
                case MessageBoxResult.Yes:
                    return new DialogResult(ButtonResult.Yes);
                case MessageBoxResult.No:
                    return new DialogResult(ButtonResult.No);
                case MessageBoxResult.OK:
                    return new DialogResult(ButtonResult.OK);
                case MessageBoxResult.Cancel:
                    return new DialogResult(ButtonResult.Cancel);
                default:
                    return new DialogResult(ButtonResult.None);
            }
        }

        private IDialogResult Select(string title, string message, IList<string> items, int currentIndex, out int selectedIndex)
        {
            selectedIndex = -1;
            IDialogResult result = new DialogResult(ButtonResult.Cancel);

            Application.Current.Dispatcher.Invoke(() =>
            {
                windowService.ShowDialog("UserInputDataDialogViewModel", new DialogParameters
                {
                    { "NavParams.Title", title },
                    { "NavParams.Message", message },
                    { "NavParams.Size", SizeToContent.WidthAndHeight },
                    { "NavParams.Items", items },
                    { "NavParams.ItemsIndex", currentIndex }
                }, r => result = r);
            });

            if (result.Result == ButtonResult.OK && result.Parameters.ContainsKey("NavParams.ItemsIndex"))
            {
                selectedIndex = result.Parameters.GetValue<int>("NavParams.ItemsIndex");
            }

            LogFile.LogInfo(title + ": " + (selectedIndex >= 0 ? items[selectedIndex] : result.Result.ToString()));
            return result;
        }

        #endregion
    }
}
