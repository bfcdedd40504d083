/*
 * Adds a bindable image source to a label item, raising change notification when the image is
 * replaced.
 */
using System.Windows.Media;
using Diagnostic.Common.ViewModels;

namespace DiagnosticGui.ViewModels.Menu
{
    public class LabelImageItemViewModel : LabelItemViewModel
    {
        private ImageSource imageSource;

        public ImageSource ImageSource
        {
            get => imageSource;
            set => SetProperty(ref imageSource, value);
        }
    }
}
