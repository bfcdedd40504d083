/*
 * Holds one help entry for binding: an icon kind, a category text, a pin number and a color
 * string, each raising change notification through Prism's SetProperty only when the new value
 * differs.
 */
using MaterialDesignThemes.Wpf;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    public class HelpInstructionViewModel : BindableBase
    {
        private PackIconKind sign;

        private string category;

        private int pin;

        private string color;
        public PackIconKind Sign
        {
            get => sign;
            set => SetProperty(ref sign, value);
        }


        public string Category
        {
            get => category;
            set => SetProperty(ref category, value);
        }

        public int Pin
        {
            get => pin;
            set => SetProperty(ref pin, value);
        }

        public string Color
        {
            get => color;
            set => SetProperty(ref color, value);
        }
    }

}
