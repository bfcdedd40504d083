using System.ComponentModel;
using System.Threading.Tasks;

using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Loading;

namespace Diagnostic.Common.ViewModels.Abstract
{
    /// <summary>
    /// Generic interface creating the ability to have multiple Profiles throughout the software
    /// TProfileContentViewModel is what define the container which houses the data
    /// </summary>
    public interface IProfileViewModel<TProfileContentViewModel> : ILoader, INotifyPropertyChanged where TProfileContentViewModel : INotifyPropertyChanged, IDataContainer
    {
        /// <summary>
        /// Each profile should have a way to represent itself
        /// </summary>
        IDataDisplay SelectedProfile { get; set; }

        /// <summary>
        /// Define the editor object which houses the data
        /// </summary>
        TProfileContentViewModel ProfileContent { get; set; }

        /// <summary>
        /// Update the selected profile (may be async)
        /// </summary>
        Task UpdateSelectedProfile();
    }
}
