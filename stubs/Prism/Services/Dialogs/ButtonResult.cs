// Stand-in for Prism's ButtonResult (the Prism library is not served by the package registry here): the answers a dialog closes with.
namespace Prism.Services.Dialogs
{
    /// <summary>
    /// The button a dialog closed with; the numbers follow the message-box results.
    /// </summary>
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }
}
