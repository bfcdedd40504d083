// Stand-in for Prism's IRegionMemberLifetime (the Prism library is not served by the package registry here): only the members this program calls.
namespace Prism.Regions
{
    /// <summary>
    /// A view or view model that tells whether its view stays in the region after navigating away
    /// (KeepAlive true) or is dropped, so the next navigation creates a new one.
    /// </summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }
}
