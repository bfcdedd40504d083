/*
 * Extends Prism's IDialogService with file and folder selection dialogs returning IDialogResult,
 * opening a file's folder, a titled message and a text prompt that returns the entered string.
 */
using System.Windows.Controls;

using Prism.Services.Dialogs;

using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IWindowService : IDialogService
    {
        IDialogResult SelectFileDialog(string title, string extension, string filter, string currentFolder);

        IDialogResult SelectFolderDialog(string description, string currentFolder);

        void ShowFileFolder(string filePath);

        void ShowMessage(string title, string message);

        string PromptForInput(string prompt, string title);
    }
}
