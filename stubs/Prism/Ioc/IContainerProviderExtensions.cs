// Stand-in for Prism's IContainerProvider generic extensions (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Ioc
{
    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }
    }
}
