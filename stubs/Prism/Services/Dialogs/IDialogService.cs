// Stand-in for Prism's IDialogService (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Shows the dialog registered under name (RegisterDialog) in the dialog window.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Opens the dialog and returns at once; callback gets the result when it closes.
        /// </summary>
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

        /// <summary>
        /// Opens the dialog modally; callback gets the result before this returns.
        /// </summary>
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }
}
