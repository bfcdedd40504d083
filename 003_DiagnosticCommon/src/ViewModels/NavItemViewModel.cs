using System;
using MaterialDesignThemes.Wpf;
using Prism.Mvvm;

namespace Diagnostic.Common.ViewModels
{
    /// <summary>
    /// One entry of the side navigation menu. Target is the page's view model type; its name is
    /// the navigation key of the page in RegionName.
    /// </summary>
    public class NavItemViewModel : BindableBase
    {
        public PackIconKind Icon { get; set; }

        public string Label { get; set; }

        public string ToolTip { get; set; }

        public string RegionName { get; set; }

        public Type Target { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }

        private bool isSelected;
    }
}
