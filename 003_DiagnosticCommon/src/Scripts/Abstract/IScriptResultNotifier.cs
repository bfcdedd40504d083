/*
 * Read-only result text of the last operation.
 */
namespace Diagnostic.Common.Scripts.Abstract
{
    public interface IScriptResultNotifier
    {
        string LastOperationResult { get; }
    }
}
