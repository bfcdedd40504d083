// Stand-in for Prism's DialogResult (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Services.Dialogs
{
    public class DialogResult : IDialogResult
    {
        /// <summary>
        /// The result of a dialog closed without an answer (ButtonResult.None).
        /// </summary>
        public DialogResult() : this(ButtonResult.None)
        {
        }

        public DialogResult(ButtonResult result) : this(result, new DialogParameters())
        {
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }

        public IDialogParameters Parameters { get; }
    }
}
