/*
 * Maps TData input to a TCommand result; the in and out markers allow variant assignment.
 */
namespace Diagnostic.Common.Controller.Abstract
{
    public interface IDataController<out TCommand, in TData>
    {
        TCommand Process(TData data);
    }
}
