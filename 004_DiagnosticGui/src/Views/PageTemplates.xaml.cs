using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Hands the events of the shared templates to the commands of the row's view model: a key in
    /// an attribute's box and a pick-list selection to UpdateValueCommand (which writes on Return,
    /// or at once for a pick list), a profile selection to ProfileChangedCommand.
    /// </summary>
    public partial class PageTemplates : ResourceDictionary
    {
        public PageTemplates()
        {
            InitializeComponent();
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            // The box's binding writes its text to the view model only on LostFocus, so on Return
            // the text is written first; the command then writes the value just typed.
            if (e.Key == Key.Return)
            {
                (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }

            if ((sender as FrameworkElement)?.DataContext is LabelTextInputViewModel viewModel &&
                viewModel.UpdateValueCommand.CanExecute(e))
            {
                viewModel.UpdateValueCommand.Execute(e);
            }
        }

        /// <summary>
        /// Only a selection the user makes writes; the selection that loading sets does not.
        /// </summary>
        private void OnPickSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.IsDropDownOpen &&
                comboBox.DataContext is LabelPickInputViewModel viewModel &&
                viewModel.UpdateValueCommand.CanExecute(e))
            {
                viewModel.UpdateValueCommand.Execute(e);
            }
        }

        private void OnProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ProfileConfigurationViewModel viewModel &&
                viewModel.ProfileChangedCommand.CanExecute(null))
            {
                viewModel.ProfileChangedCommand.Execute(null);
            }
        }
    }
}
