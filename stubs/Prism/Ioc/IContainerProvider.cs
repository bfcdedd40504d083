// Stand-in for Prism's IContainerProvider (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Resolves services from the application's container.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }
}
