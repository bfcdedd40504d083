/*
 * Asynchronous initialization from an untyped parameter list.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.Controller.Abstract
{
    public interface IInitializeController
    {
        Task Initialize(params object[] parameters);
    }
}
