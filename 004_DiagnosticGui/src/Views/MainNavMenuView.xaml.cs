using System.Windows;
using System.Windows.Controls;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Side navigation menu; loading and item selection are passed to the view model's commands.
    /// </summary>
    public partial class MainNavMenuView : UserControl
    {
        public MainNavMenuView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => (DataContext as MainNavMenuViewModel)?.LoadCommand.Execute(null);

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                (DataContext as MainNavMenuViewModel)?.ItemSelectedCommand.Execute(e.AddedItems[0]);
            }
        }
    }
}
