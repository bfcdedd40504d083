using System;
using System.Windows;
using DiagnosticGui.ViewModels;
using Prism.Services.Dialogs;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// The shell. Window events are passed to the view model's commands; the user popup opens the
    /// About window.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel;
        private readonly IDialogService dialogService;

        public MainWindow(MainWindowViewModel viewModel, IDialogService dialogService)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.dialogService = dialogService;
            DataContext = viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => viewModel.LoadedCommand.Execute(null);

        private void OnStateChanged(object sender, EventArgs e) => viewModel.StateChangedCommand.Execute(null);

        private void OnLostFocus(object sender, RoutedEventArgs e) => viewModel.LostFocusCommand.Execute(e);

        private void OnLocationChanged(object sender, EventArgs e) => viewModel.LocationChangedCommand.Execute(e);

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            viewModel.IsUserPopupOpen = false;
            dialogService.ShowDialog("AboutWindowViewModel", new DialogParameters
            {
                { "NavParams.Title", "About" },
                { "NavParams.Size", SizeToContent.WidthAndHeight }
            }, _ => { });
        }
    }
}
