using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Connect page; the selection, focus and key events are passed to the view model's commands.
    /// </summary>
    public partial class ConnectView : UserControl
    {
        public ConnectView()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) => (DataContext as ConnectViewModel)?.SelectionChangedCommand.Execute(null);

        /// <summary>
        /// The box's binding also writes its text to the timeout on LostFocus, and this handler
        /// may run first; the text is written here so the command applies the new timeout.
        /// </summary>
        private void OnTimeoutChanged(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            (DataContext as ConnectViewModel)?.TimeoutChangedCommand.Execute(null);
        }

        private void OnMeterTagKeyDown(object sender, KeyEventArgs e) => (DataContext as ConnectViewModel)?.WriteMeterTagCommand.Execute(e);

        private void OnManufacturingSelectionChanged(object sender, SelectionChangedEventArgs e) => (DataContext as ConnectViewModel)?.ManufacturingSelectionChangedCommand.Execute(e);
    }
}
