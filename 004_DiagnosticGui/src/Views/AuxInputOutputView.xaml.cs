using System.Windows.Controls;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Aux input/output: the meter factor follows its three inputs, and the analog signal choices
    /// follow the alarm setting.
    /// </summary>
    public partial class AuxInputOutputView : UserControl
    {
        public AuxInputOutputView()
        {
            InitializeComponent();
        }

        private void OnMeterFactorInputChanged(object sender, TextChangedEventArgs e) => (DataContext as AuxInputOutputViewModel)?.MeterFactorNeedsUpdateCommand.Execute(null);

        private void OnAlarmSelectionChanged(object sender, SelectionChangedEventArgs e) => (DataContext as AuxInputOutputViewModel)?.AlarmUpdatedCommand.Execute(null);
    }
}
