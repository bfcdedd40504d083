// Stand-in for Prism's IContainerRegistry extensions (the Prism library is not served by the package registry here): only the members this program calls.
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Prism.Ioc
{
    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry Register<T>(this IContainerRegistry registry)
        {
            return registry.Register(typeof(T), typeof(T));
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.Register(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
        {
            return registry.Register(typeof(TFrom), typeof(TTo), name);
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
        {
            return registry.RegisterSingleton(typeof(T), typeof(T));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            return registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
        {
            return registry.RegisterSingleton(typeof(TFrom), typeof(TTo), name);
        }

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
        {
            return registry.RegisterInstance(typeof(T), instance);
        }

        public static bool IsRegistered<T>(this IContainerRegistry registry)
        {
            return registry.IsRegistered(typeof(T));
        }

        /// <summary>
        /// Makes TView the target of navigation to name (the view's type name when none is given).
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }

        /// <summary>
        /// As RegisterForNavigation&lt;TView&gt;, and the view gets a TViewModel from the container as
        /// its DataContext when it is created.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            ViewModelRegistry.Register(typeof(TView), typeof(TViewModel));
            registry.RegisterForNavigation<TView>(name);
        }

        /// <summary>
        /// Makes TView, with a TViewModel as its DataContext, the dialog shown for name (the view's
        /// type name when none is given).
        /// </summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TViewModel : IDialogAware
        {
            ViewModelRegistry.Register(typeof(TView), typeof(TViewModel));
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }

        /// <summary>
        /// The window that the dialog service puts every dialog into.
        /// </summary>
        public static void RegisterDialogWindow<TWindow>(this IContainerRegistry registry) where TWindow : IDialogWindow
        {
            registry.Register(typeof(IDialogWindow), typeof(TWindow));
        }
    }
}
