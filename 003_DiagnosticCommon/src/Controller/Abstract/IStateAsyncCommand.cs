/*
 * Asynchronous state command; parameters is a plain array rather than params, so callers must pass
 * one.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.Controller.Abstract
{
    public interface IStateAsyncCommand
    {
        Task Execute(object[] parameters);
    }
}
