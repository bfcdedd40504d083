// Stand-in for Prism's view-to-view-model mapping (ViewModelLocationProvider; the Prism library is not served by the package registry here): only what the registration and navigation code here needs.
using System;
using System.Collections.Concurrent;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    /// <summary>
    /// Remembers which view model belongs to a view registered for navigation or as a dialog, and
    /// gives a freshly created view its view model from the container.
    /// </summary>
    internal static class ViewModelRegistry
    {
        private static readonly ConcurrentDictionary<Type, Type> viewModels = new ConcurrentDictionary<Type, Type>();

        public static void Register(Type viewType, Type viewModelType)
        {
            viewModels[viewType] = viewModelType;
        }

        /// <summary>
        /// Sets the registered view model as DataContext when the view has none of its own.
        /// </summary>
        public static void AutoWire(object view, IContainerProvider container)
        {
            if (view is FrameworkElement element
                && element.ReadLocalValue(FrameworkElement.DataContextProperty) == DependencyProperty.UnsetValue
                && viewModels.TryGetValue(view.GetType(), out var viewModelType))
            {
                element.DataContext = container.Resolve(viewModelType);
            }
        }
    }
}
