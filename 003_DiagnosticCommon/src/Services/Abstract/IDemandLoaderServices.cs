/*
 * Runs a given ILoader on demand with untyped parameters and reports activity through
 * IActivityNotifier.
 */
using System.Threading.Tasks;

using Diagnostic.Common.Handler;
using Diagnostic.Common.Loading;

namespace Diagnostic.Common.Services.Abstract
{
    public interface IDemandLoaderServices : IActivityNotifier
    {
        Task Load(ILoader loader, params object[] parameters);
    }
}
