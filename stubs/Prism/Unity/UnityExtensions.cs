// Stand-in for Prism.Unity's GetContainer extensions (the Prism library is not served by the package registry here): only the members this program calls.
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public static class PrismIocExtensions
    {
        /// <summary>
        /// The Unity container behind the provider, for calls that Prism's interfaces do not offer
        /// (such as ResolveAll).
        /// </summary>
        public static IUnityContainer GetContainer(this IContainerProvider containerProvider)
        {
            return ((UnityContainerExtension)containerProvider).Instance;
        }
    }
}
