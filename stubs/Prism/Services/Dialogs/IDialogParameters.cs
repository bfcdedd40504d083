// Stand-in for Prism's IDialogParameters (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Named values passed to a dialog when it opens, or back from it when it closes.
    /// </summary>
    public interface IDialogParameters
    {
        bool ContainsKey(string key);

        /// <summary>
        /// The value stored under key as a T, or default(T) when there is none.
        /// </summary>
        T GetValue<T>(string key);
    }
}
