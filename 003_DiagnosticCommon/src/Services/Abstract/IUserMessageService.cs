/*
 * Shows operator dialogs through Prism dialog types: manufacturing step confirmations, file and
 * folder access problems, boot loader versus device detection, USB and COM port issues,
 * command-line automation warnings, and access-level or write-state errors. Methods that return
 * IDialogResult let the caller act on the operator's answer, and a _YesNo suffix names a yes or no
 * prompt; the void methods give the caller nothing to act on.
 */
using Prism.Services.Dialogs;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Data;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IUserMessageService
    {
        /// <summary>
        /// Takes the calling function's name and both step descriptions; the returned result holds
        /// the operator's yes or no.
        /// </summary>
        IDialogResult PromptOperatorToConfirmRevertOfManufacturingStepComplete_YesNo(string CallingFunction, string PreviousStepDescription, string NewStepDescription);

        IDialogResult PromptOperatorToConfirmSkippingManufacturingSteps_YesNo(string CallingFunction, string PreviousStepDescription, string NewStepDescription);

        void ShowReloadAttributesDontExistError(string ImportLabel, string AttributeErrors, string File);

        void ShowAccessLevelError(AccessLevelOperation eOperation, string sError, string sDescription, UserInterfaceAccessLevel eAccessLevel);

        void ShowUnstreamableError(string sDescription);

        void ShowWriteStateError(AccessLevelOperation eOperation, string sDescription, ManufacturingSteps eDeviceWriteState);

        /// <summary>
        /// Passes how many attributes of a file were not found, their names joined in one string
        /// and the file type, and returns whether to continue.
        /// </summary>
        IDialogResult ShowOneOrMoreAttributesInFileToLoadNotFoundContinue_YesNo(string sFile, int intNotFoundCount, string stringNotFound, FileTypeEnum eFileType);

        IDialogResult ShowFileInUseAndCannotAccessRetry_YesNo(string sFile);

        IDialogResult ShowUncaughtFailureToLoadAttributeDatabase(string sFile);

        IDialogResult ShowFileInUseAndCannotDeleteRetry_YesNo(string sFile);

        IDialogResult ShowDeviceDetectedInsteadOfBootLoaderRetry_YesNo(DeviceType eDevice);

        IDialogResult ShowMPEDetectedInsteadOfBootLoaderRetry_YesNo();

        IDialogResult ShowBootloaderDetectedInsteadOfDeviceRetry_YesNo();

        IDialogResult ShowUSBPortNotDetectedRetry_YesNo();

        /// <summary>
        /// Besides the dialog result, returns the chosen pick-list entry through out parameters:
        /// its value, index, full description, abbreviation and description; iCurrentSelectedIndex
        /// supplies the current index.
        /// </summary>
        IDialogResult DisplayPickListToSelect(PickList cPickList, int iCurrentSelectedIndex, string stringMessage, string stringHeader, out string stringSelectedValue, out int intSelectedIndex,
            out string stringSelectedFullDescription, out string stringSelectedAbbreviation, out string stringSelectedDescription);

        /// <summary>
        /// Returns the chosen COM port in both its short and long name forms.
        /// </summary>
        IDialogResult DisplayListOfCOMPortsToSelect(out string stringSelectedCOMPortShortName, out string stringSelectedCOMPortLongName);

        IDialogResult ShowUSBCommunicationsWriteTimeoutRetry_YesNo();

        IDialogResult WarnUnableToLoadSourceFileCommandLineAutomation(string sSourceFile);

        IDialogResult ShowUnknownCommandLineArguments(string sCommandLineArgsPassed, string sCommandLineArgsValid);

        IDialogResult WarnUnableToLoadDatabaseForCommandLineAutomation();

        IDialogResult WarnUnableToDetectDeviceForCommandLineAutomation_YesNo();

        IDialogResult ShowCommandLineStartsWithC(string sCommandLineArgsPassed);

        IDialogResult ShowFileDoesNotExist(string file, string head);

        IDialogResult ShowFolderDoesNotExist(string file, string head);

        /// <summary>
        /// yesNo defaults to false; passing true makes the message a yes or no prompt.
        /// </summary>
        IDialogResult ShowAndLogMessage(string message, string title, bool yesNo = false);

        /// <summary>
        /// Both boot loader methods take the detected boot loader version and the text of supported
        /// versions.
        /// </summary>
        IDialogResult ShowBootloaderRequiresUpdateFSMToUpdate(string sBootLoaderVersion, string sSupportedString);

        IDialogResult ShowBootloaderVersionNotSupported(string sBootLoaderVersion, string sSupportedString);

        void ShowTerminalScriptPause(string ScriptPauseMessage);
    }
}
