// Stand-in for Prism's IContainerRegistry (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Ioc
{
    /// <summary>
    /// Registers the application's types with its container. A registration with a name is an
    /// additional one; resolving all registrations of a type returns the named ones.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry RegisterSingleton(Type from, Type to, string name);

        IContainerRegistry RegisterInstance(Type type, object instance);

        bool IsRegistered(Type type);
    }
}
