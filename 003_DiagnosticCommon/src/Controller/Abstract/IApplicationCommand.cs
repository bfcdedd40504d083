/*
 * Asynchronous command that takes an untyped, variable-length argument list.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.Controller.Abstract
{
    public interface IApplicationCommand
    {
        Task Execute(params object[] parameters);
    }
}
