/*
 * Pairs a WindowAction with dialog parameters. It does not derive from EventArgs. The one-argument
 * constructor supplies an empty DialogParameters, so Parameters is not null in that case.
 */
using Diagnostic.Common.Constants;
using Prism.Services.Dialogs;
using System;

namespace Diagnostic.Common.Events.Args
{
    public class DialogEventArgs
    {
        public DialogEventArgs(WindowAction action)
            : this(action, new DialogParameters())
        { }

        public DialogEventArgs(WindowAction action, IDialogParameters parameters)
        {
            Action = action;
            Parameters = parameters;
        }

        public WindowAction Action { get; }

        public IDialogParameters Parameters { get; }

    }
}
