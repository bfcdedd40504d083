/*
 * View model base that, with KeepAlive false by default, lets Prism remove its view from the
 * region once deactivated.
 */
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Regions;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class RegionViewModelBase : ViewModelBase, IRegionMemberLifetime
{
    public bool KeepAlive { get; protected set; } = false;
}
