/*
 * Navigation view model holding an initially empty observable collection of category view models,
 * with no loading logic of its own.
 */
using System.Collections.ObjectModel;
using Diagnostic.Common.ViewModels;

namespace DiagnosticGui.ViewModels.Abstract;

public class PatternCategoryViewModel<TCategoryViewModel> : NavigationViewModelBase
{
    public ObservableCollection<TCategoryViewModel> Categories { get; }

    public PatternCategoryViewModel()
    {
        Categories = new ObservableCollection<TCategoryViewModel>();
    }
}
