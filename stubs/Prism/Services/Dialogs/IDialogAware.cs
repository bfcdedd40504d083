// Stand-in for Prism's IDialogAware (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// The view model of a dialog shown through IDialogService.
    /// </summary>
    public interface IDialogAware
    {
        /// <summary>
        /// The dialog window's title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Asked before the window closes; false keeps it open.
        /// </summary>
        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);

        /// <summary>
        /// Raised by the view model to close its dialog with the given result.
        /// </summary>
        event Action<IDialogResult> RequestClose;
    }
}
