/*
 * Requested window action: Update (0) or Close (1).
 */
namespace Diagnostic.Common.Constants
{
    public enum WindowAction
    {
        Update,
        Close
    }
}
