using System.Windows.Controls;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Pipe configuration: the choices cascade (type, then material, then schedule, then size)
    /// through the view model's commands.
    /// </summary>
    public partial class PipeConfigView : UserControl
    {
        public PipeConfigView()
        {
            InitializeComponent();
        }

        private PipeConfigViewModel ViewModel => DataContext as PipeConfigViewModel;

        private void OnPipeTypeChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.PipeTypeUpdatedCommand.Execute(null);

        private void OnMaterialChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.MaterialUpdatedCommand.Execute(null);

        private void OnScheduleChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.ScheduleUpdatedCommand.Execute(null);

        private void OnTechNameChanged(object sender, TextChangedEventArgs e) => ViewModel?.CheckTechNameCommand.Execute(null);
    }
}
