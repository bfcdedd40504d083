/*
 * Contract for anything that exposes settable, untyped custom content.
 */
namespace Diagnostic.Common.Views.Abstract
{
    public interface IDialogCustomContent
    {
        object CustomContent { get; set; }
    }
}
