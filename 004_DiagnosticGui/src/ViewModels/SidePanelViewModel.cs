/*
 * Holds a side panel's open state, raising change notification through SetProperty, and an
 * observable collection of the view models shown in it, created once in the constructor and never
 * replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Diagnostic.Common.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels
{
    public class SidePanelViewModel : ViewModelBase
    {
        private bool isOpened;
        public bool IsOpened
        {
            get => isOpened;
            set => SetProperty(ref isOpened, value);
        }

        public ObservableCollection<INotifyPropertyChanged> PanelContents { get; }

        public SidePanelViewModel() : base()
        {
            PanelContents = new ObservableCollection<INotifyPropertyChanged>();
        }
    }
}
