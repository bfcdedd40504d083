// Stand-in for Prism's IDialogWindow (the Prism library is not served by the package registry here): the members the program's dialog window implements.
using System;
using System.ComponentModel;
using System.Windows;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// The window a dialog is shown in (registered with RegisterDialogWindow). A WPF Window
    /// provides all of these but Result.
    /// </summary>
    public interface IDialogWindow
    {
        object Content { get; set; }

        void Close();

        Window Owner { get; set; }

        void Show();

        bool? ShowDialog();

        object DataContext { get; set; }

        event RoutedEventHandler Loaded;

        event EventHandler Closed;

        event CancelEventHandler Closing;

        /// <summary>
        /// The result the dialog closed with.
        /// </summary>
        IDialogResult Result { get; set; }

        Style Style { get; set; }
    }
}
