// Stand-in for Prism's UnityContainerExtension (the Prism library is not served by the package registry here): the container provider and registry over the Unity container that the registry does serve.
using System;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    /// <summary>
    /// Puts IContainerProvider and IContainerRegistry over one Unity container, and registers
    /// itself in it, so classes can take either interface in their constructor.
    /// </summary>
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            Instance.RegisterInstance(typeof(IContainerProvider), null, this, new ContainerControlledLifetimeManager());
            Instance.RegisterInstance(typeof(IContainerRegistry), null, this, new ContainerControlledLifetimeManager());
        }

        public IUnityContainer Instance { get; }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type, null);
        }

        public object Resolve(Type type, string name)
        {
            return Instance.Resolve(type, name);
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            return Register(from, to, null);
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name, new TransientLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            return RegisterSingleton(from, to, null);
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name)
        {
            Instance.RegisterType(from, to, name, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, null, instance, new ContainerControlledLifetimeManager());
            return this;
        }

        public bool IsRegistered(Type type)
        {
            return Instance.IsRegistered(type);
        }
    }
}
