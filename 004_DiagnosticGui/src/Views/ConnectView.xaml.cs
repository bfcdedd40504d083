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

        private void OnTimeoutChanged(object sender, RoutedEventArgs e) => (DataContext as ConnectViewModel)?.TimeoutChangedCommand.Execute(null);

        private void OnMeterTagKeyDown(object sender, KeyEventArgs e) => (DataContext as ConnectViewModel)?.WriteMeterTagCommand.Execute(e);

        private void OnManufacturingSelectionChanged(object sender, SelectionChangedEventArgs e) => (DataContext as ConnectViewModel)?.ManufacturingSelectionChangedCommand.Execute(e);
    }
}
