// Stand-in for Prism's INavigationAware (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Regions
{
    /// <summary>
    /// A view or view model that takes part in region navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>
        /// Whether this existing view should be shown again for the navigation, instead of a new one.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}
