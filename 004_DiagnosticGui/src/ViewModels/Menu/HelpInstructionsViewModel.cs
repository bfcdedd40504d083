/*
 * Groups help instructions under one icon and heading; Icon and Name raise change notifications,
 * while the Instructions collection is created once and only its contents change.
 */
using System.Collections.ObjectModel;
using MaterialDesignThemes.Wpf;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    public class HelpInstructionsViewModel : BindableBase
    {
        private PackIconKind icon;
        private string name;

        public PackIconKind Icon
        {
            get => icon;
            set => SetProperty(ref icon, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public ObservableCollection<HelpInstructionViewModel> Instructions { get; } =
            new ObservableCollection<HelpInstructionViewModel>();
    }
}
