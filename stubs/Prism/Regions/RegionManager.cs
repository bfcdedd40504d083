// Stand-in for Prism's RegionManager (the Prism library is not served by the package registry here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Unity;

namespace Prism.Regions
{
    /// <summary>
    /// Keeps the regions of the shell and navigates them. A ContentControl becomes a region through
    /// the RegionName attached property (prism:RegionManager.RegionName="Regions.Main"); the region
    /// is registered once the control sits below the shell, which carries the region manager.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        /// <summary>
        /// Set on the shell and inherited by every element below it, so a region host finds its
        /// region manager as soon as it is placed in the shell's tree.
        /// </summary>
        private static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnRegionManagerChanged));

        private readonly IContainerProvider container;
        private readonly Dictionary<string, Region> regions = new Dictionary<string, Region>();

        public RegionManager(IContainerProvider container)
        {
            this.container = container;
        }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        internal static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            TryRegister(element);
            if (element is FrameworkElement frameworkElement)
            {
                // A host created before its region manager is reachable registers when it loads.
                frameworkElement.Loaded -= OnHostLoaded;
                frameworkElement.Loaded += OnHostLoaded;
            }
        }

        private static void OnRegionManagerChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            TryRegister(element);
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            TryRegister((DependencyObject)sender);
        }

        private static void TryRegister(DependencyObject element)
        {
            var name = GetRegionName(element);
            if (!string.IsNullOrEmpty(name) && element.GetValue(RegionManagerProperty) is RegionManager manager)
            {
                manager.AddRegion(name, element);
            }
        }

        /// <summary>
        /// A later host with the same name (a view created anew) takes the region over.
        /// </summary>
        private void AddRegion(string name, DependencyObject element)
        {
            if (!(element is ContentControl host))
            {
                throw new InvalidOperationException($"Region '{name}' must be a ContentControl, not {element.GetType().Name}.");
            }

            lock (regions)
            {
                if (!regions.TryGetValue(name, out var region) || region.Host != host)
                {
                    regions[name] = new Region(host);
                }
            }
        }

        public void RequestNavigate(string regionName, Uri target)
        {
            Region region;
            lock (regions)
            {
                regions.TryGetValue(regionName, out region);
            }

            if (region == null)
            {
                Trace.TraceWarning($"Navigation to '{target}' failed: region '{regionName}' is not registered.");
                return;
            }

            if (!region.Host.Dispatcher.CheckAccess())
            {
                region.Host.Dispatcher.Invoke(() => Navigate(region, target));
            }
            else
            {
                Navigate(region, target);
            }
        }

        /// <summary>
        /// As in Prism, a failed navigation (for example a view model whose construction throws)
        /// leaves the region as it was and is only traced, since no caller asks for the result.
        /// </summary>
        private void Navigate(Region region, Uri target)
        {
            try
            {
                var context = new NavigationContext(target);
                var name = GetTargetName(target);

                foreach (var active in region.ActiveViews)
                {
                    ViewAndViewModelAction<INavigationAware>(active, aware => aware.OnNavigatedFrom(context));
                }

                var view = FindExistingView(region, name, context);
                if (view == null)
                {
                    view = container.Resolve(typeof(object), name);
                    ViewModelRegistry.AutoWire(view, container);
                    region.Views.Add(view);
                }

                region.Activate(view);
                ViewAndViewModelAction<INavigationAware>(view, aware => aware.OnNavigatedTo(context));
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Navigation to '{target}' failed: {exception}");
            }
        }

        private static string GetTargetName(Uri target)
        {
            var text = target.OriginalString;
            var query = text.IndexOf('?');
            return query >= 0 ? text.Substring(0, query) : text;
        }

        /// <summary>
        /// A view already in the region is reused when its type is the one registered for the name
        /// (or is named so) and neither it nor its view model declines through IsNavigationTarget.
        /// </summary>
        private object FindExistingView(Region region, string name, NavigationContext context)
        {
            var registeredType = container.GetContainer().Registrations
                .FirstOrDefault(r => r.RegisteredType == typeof(object) && r.Name == name)?.MappedToType;

            return region.Views.FirstOrDefault(view =>
                (view.GetType() == registeredType || view.GetType().Name == name || view.GetType().FullName == name)
                && IsNavigationTarget(view, context));
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            if (view is INavigationAware aware && !aware.IsNavigationTarget(context))
            {
                return false;
            }

            return !((view as FrameworkElement)?.DataContext is INavigationAware viewModel) || viewModel.IsNavigationTarget(context);
        }

        /// <summary>
        /// Runs the action on the view and then on its view model, for each that implements T.
        /// </summary>
        internal static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }

            if (view is FrameworkElement element && element.DataContext is T viewModel && !ReferenceEquals(viewModel, view))
            {
                action(viewModel);
            }
        }

        /// <summary>
        /// A ContentControl region: it holds the views navigated to and shows one at a time.
        /// </summary>
        private sealed class Region
        {
            public Region(ContentControl host)
            {
                Host = host;
            }

            public ContentControl Host { get; }

            public List<object> Views { get; } = new List<object>();

            public object ActiveView { get; private set; }

            public IEnumerable<object> ActiveViews => ActiveView == null ? Enumerable.Empty<object>() : new[] { ActiveView };

            /// <summary>
            /// Shows view; the view it replaces leaves the region unless it (or its view model)
            /// keeps alive through IRegionMemberLifetime.
            /// </summary>
            public void Activate(object view)
            {
                if (ReferenceEquals(ActiveView, view))
                {
                    return;
                }

                var previous = ActiveView;
                ActiveView = view;
                Host.Content = view;

                if (previous != null && !KeepAlive(previous))
                {
                    Views.Remove(previous);
                }
            }

            /// <summary>
            /// The view's own answer first, then its view model's; kept when neither answers.
            /// </summary>
            private static bool KeepAlive(object view)
            {
                if (view is IRegionMemberLifetime lifetime)
                {
                    return lifetime.KeepAlive;
                }

                return !((view as FrameworkElement)?.DataContext is IRegionMemberLifetime viewModelLifetime) || viewModelLifetime.KeepAlive;
            }
        }
    }
}
