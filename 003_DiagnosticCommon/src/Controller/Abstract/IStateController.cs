/*
 * Read-only access to a holder's current and previous states.
 */
namespace Diagnostic.Common.Controller.Abstract
{
    public interface IStateController<TState>
    {
        TState State { get; }

        TState PreviousState { get; }
    }
}
