/*
 * Code-behind for a firmware user control that loads its XAML and binds to a caller-supplied view
 * model.
 */
using DiagnosticGui.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for FirmwarePublicView.xaml
    /// </summary>
    public partial class FirmwarePublicView : UserControl
    {
        public static bool flagUpdateSlave = false;
        public FirmwarePublicView(FirmwareViewModel viewModel)
        {
            this.InitializeComponent();
            // Bindings declared in the XAML resolve against this injected view model.
            DataContext = viewModel;
        }
    }
}
