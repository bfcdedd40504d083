using System;
using System.Windows;
using System.Windows.Input;

namespace Diagnostic.Common
{
    /// <summary>
    /// Shows the wait cursor over the whole application while a long operation runs.
    /// </summary>
    public static class UiServices
    {
        /// <summary>
        /// Sets the wait cursor; it stays until ClearBusyState. Callable from any thread.
        /// </summary>
        public static void SetBusyState()
        {
            SetOverrideCursor(Cursors.Wait);
        }

        /// <summary>
        /// Restores the normal cursor.
        /// </summary>
        public static void ClearBusyState()
        {
            SetOverrideCursor(null);
        }

        private static void SetOverrideCursor(Cursor cursor)
        {
            // Without a running application (no dispatcher) there is no cursor to change.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            if (dispatcher.CheckAccess())
                Mouse.OverrideCursor = cursor;
            else
                dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = cursor));
        }
    }
}
