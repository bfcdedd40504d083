using System.ComponentModel;

namespace Diagnostic.Common.ViewModel
{
    public interface IInitializeViewModel : INotifyPropertyChanged
    {
        void Initialize(params object[] parameters);
    }
}
