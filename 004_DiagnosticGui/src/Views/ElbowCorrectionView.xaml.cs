using System.Windows.Controls;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.Views
{
    public partial class ElbowCorrectionView : UserControl
    {
        public ElbowCorrectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A choice the user makes is written, as the page templates' pick rows do; the selection
        /// that a reading sets is not.
        /// </summary>
        private void OnPickSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox { IsDropDownOpen: true, DataContext: LabelPickInputViewModel viewModel } && viewModel.UpdateValueCommand.CanExecute(e))
            {
                viewModel.UpdateValueCommand.Execute(e);
            }
        }
    }
}
