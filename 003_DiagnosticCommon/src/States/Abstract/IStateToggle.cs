/*
 * Toggles a state asynchronously, using a value of type T.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.States.Abstract
{
    public interface IStateToggle<in T>
    {
        Task Toggle(T value);
    }
}
