/*
 * Asynchronous loader that carries a LoadPriority and takes untyped load parameters.
 */
using System.Threading.Tasks;


using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Loading
{
    public interface ILoader
    {
        LoadPriority Priority { get; }

        Task Load(params object[] parameters);
    }
}
