using System.Windows.Controls;
using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for TerminalView.xaml
    /// </summary>
    public partial class TerminalView : UserControl
    {
        /// <summary>
        /// The terminal screen's layout comes entirely from its XAML file.
        /// </summary>
        public TerminalView()
        {
            // Loads TerminalView.xaml; named controls are unset until this call returns.
            InitializeComponent();
        }

        /// <summary>
        /// Return runs the command; the Ctrl keys walk the history. Down moves into the suggestions.
        /// </summary>
        private void OnCommandKeyDown(object sender, KeyEventArgs e)
        {
            if (!(DataContext is TerminalViewModel viewModel)) return;

            if (e.Key == Key.Down && viewModel.CommandInput.IsSuggestionsOpen && SuggestionList.Items.Count > 0)
            {
                SuggestionList.SelectedIndex = 0;
                ((ListBoxItem)SuggestionList.ItemContainerGenerator.ContainerFromIndex(0))?.Focus();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return) viewModel.CommandInput.IsSuggestionsOpen = false;

            viewModel.CommandInput.ExecuteScriptCommand.Execute(e);
        }

        /// <summary>
        /// Typing opens the suggestions; text set by the view model (history, clearing) does not.
        /// </summary>
        private void OnCommandTextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is TerminalViewModel viewModel && CommandBox.IsKeyboardFocused)
            {
                viewModel.CommandInput.IsSuggestionsOpen = !string.IsNullOrEmpty(CommandBox.Text);
            }
        }

        private void OnSuggestionChosen(object sender, MouseButtonEventArgs e) => ChooseSuggestion();

        private void OnSuggestionKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ChooseSuggestion();
                e.Handled = true;
            }
        }

        /// <summary>
        /// An attribute replaces the text; an operation is appended to it.
        /// </summary>
        private void ChooseSuggestion()
        {
            if (!(DataContext is TerminalViewModel viewModel) || !(SuggestionList.SelectedItem is IHintDisplay hint)) return;

            var text = hint.Type == HintType.Operation ? viewModel.CommandInput.Filter + hint.Hint : hint.Hint;
            viewModel.CommandInput.FilterChangedCommand.Execute(text);
            viewModel.CommandInput.IsSuggestionsOpen = false;

            CommandBox.Focus();
            CommandBox.CaretIndex = text.Length;
        }
    }
}
