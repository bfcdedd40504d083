using System.ComponentModel;
using System.Threading.Tasks;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;
namespace Diagnostic.Common.ViewModel
{
    public interface IProfileViewModel<TProfileContentViewModel> : ILoader, INotifyPropertyChanged where TProfileContentViewModel : INotifyPropertyChanged, IDataContainer
    {
        IDataDisplay SelectedProfile { get; set; }
        TProfileContentViewModel ProfileContent { get; set; }
        Task UpdateSelectedProfile();
    }
}
