// Stand-in for Prism's NavigationContext (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Regions
{
    /// <summary>
    /// Describes one navigation request.
    /// </summary>
    public class NavigationContext
    {
        public NavigationContext(Uri uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The navigation target as requested.
        /// </summary>
        public Uri Uri { get; }
    }
}
