// Stand-in for Prism's IDialogResult (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Services.Dialogs
{
    public interface IDialogResult
    {
        ButtonResult Result { get; }

        /// <summary>
        /// Values the dialog hands back; never null.
        /// </summary>
        IDialogParameters Parameters { get; }
    }
}
