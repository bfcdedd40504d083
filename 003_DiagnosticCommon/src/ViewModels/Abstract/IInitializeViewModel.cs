/*
 * Contract for a view model whose setup takes any number of untyped arguments.
 */
using System.ComponentModel;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public interface IInitializeViewModel : INotifyPropertyChanged
    {
        void Initialize(params object[] parameters);
    }
}
