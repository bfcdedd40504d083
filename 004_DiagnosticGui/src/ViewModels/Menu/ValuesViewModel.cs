/*
 * A labeled group of data attributes. Values is created once as an observable collection, so bound
 * views see items being added or removed, while changes to Label raise no notification.
 */
using System.Collections.Generic;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using System.Collections.ObjectModel;

namespace DiagnosticGui.ViewModels.Menu
{
    public class ValuesViewModel : ViewModelBase, IDataContainer
    {
        public string Label { get; set; }

        public ICollection<IDataAttribute> Values { get; }

        public ValuesViewModel() 
        {
            Values = new ObservableCollection<IDataAttribute>();
        }
    }
}
