/*
 * Dialog contract with a settable title and a show call that returns a nullable bool result.
 */
namespace Diagnostic.Common.Views.Abstract
{
    public interface IDialogView
    {
        string Title { get; set; }

        bool? ShowDialog();
    }
}
