// Stand-in for Prism's IDialogService extensions (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Services.Dialogs
{
    public static class IDialogServiceExtensions
    {
        /// <summary>
        /// Opens the dialog without parameters, and without waiting for its result.
        /// </summary>
        public static void Show(this IDialogService dialogService, string name)
        {
            dialogService.Show(name, new DialogParameters(), null);
        }
    }
}
