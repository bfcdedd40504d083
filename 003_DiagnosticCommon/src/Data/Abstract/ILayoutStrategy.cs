/*
 * Named layout strategy that updates the layout asynchronously from untyped parameters.
 */
using System.Threading.Tasks;

namespace Diagnostic.Common.Data.Abstract
{
    public interface ILayoutStrategy
    {
        string Name { get; }

        Task UpdateLayout(params object[] parameters);
    }
}
