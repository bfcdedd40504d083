using System.Collections.Generic;
using System.ComponentModel;
using Diagnostic.Common.Data.Abstract;
namespace Diagnostic.Common.ViewModel
{
    public interface IDataViewModel : INotifyPropertyChanged
    {
        string Name { get; set; }
        IEnumerable<IInputDataDisplay> DataValues { get; }
    }
}
