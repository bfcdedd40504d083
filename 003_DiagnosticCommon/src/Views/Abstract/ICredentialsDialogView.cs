/*
 * Dialog contract that adds a read-only username and password, and a switch for the user's
 * visibility.
 */
namespace Diagnostic.Common.Views.Abstract
{
    public interface ICredentialsDialogView : IDialogView
    {
        string Username { get; }
        string Password { get; }

        void SetUserVisibility(bool isVisible);
    }
}
