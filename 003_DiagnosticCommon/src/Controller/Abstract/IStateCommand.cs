/*
 * Synchronous state command taking an explicit object array of parameters.
 */
namespace Diagnostic.Common.Controller.Abstract
{
    public interface IStateCommand
    {
        void Execute(object[] parameters);
    }
}
