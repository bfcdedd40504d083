using Prism.Regions;

namespace Diagnostic.Common.ViewModels.Abstract
{
    /// <summary>
    /// View model of a fixed part of the shell (tool bar, status bar); it stays in its region for
    /// the life of the window.
    /// </summary>
    public abstract class PageViewModelBase : ViewModelBase, IRegionMemberLifetime
    {
        public bool KeepAlive => true;
    }
}
