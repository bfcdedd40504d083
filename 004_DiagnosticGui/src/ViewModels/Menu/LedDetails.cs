using System.Windows.Media;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// One status light of the firmware update page: the step it names and its present colour.
    /// </summary>
    public class LedDetails : BindableBase
    {
        public string Label
        {
            get => label;
            set => SetProperty(ref label, value);
        }

        public Color LedColor
        {
            get => ledColor;
            set => SetProperty(ref ledColor, value);
        }

        private string label;
        private Color ledColor;
    }
}
