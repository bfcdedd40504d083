using Prism.Mvvm;

namespace Diagnostic.Common.ViewModels
{
    /// <summary>
    /// Base of the label items shown in the menus.
    /// </summary>
    public class LabelItemViewModel : BindableBase
    {
    }
}
