// Stand-in for Prism's IRegionManager (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Regions
{
    /// <summary>
    /// Navigates the named regions of the shell (ContentControls marked with
    /// RegionManager.RegionName) to the views registered for navigation.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// Shows in regionName the view registered under the target's name (for example
        /// new Uri("MainViewModel", UriKind.Relative)).
        /// </summary>
        void RequestNavigate(string regionName, Uri target);
    }
}
