/*
 * A named menu section. Name raises change notification, but replacing the Items collection of
 * operations does not, so bindings see only changes made inside the collection.
 */
using System.Collections.ObjectModel;
using Diagnostic.Common.Command;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Logging;
using Diagnostic.Common.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    public class SectionViewModel : ViewModelBase
    {
        private string name;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public ObservableCollection<INotifyOperation> Items { get; set; }
    }

}
