using Diagnostic.Common.ViewModels.Abstract;

namespace Diagnostic.Common.ViewModels
{
    /// <summary>
    /// View model of a top-level window.
    /// </summary>
    public abstract class WindowViewModelBase : ViewModelBase
    {
    }
}
