using System.Windows.Controls;
using System.Windows.Input;
using DiagnosticGui.ViewModels;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// The main area: connection banner, nav menu, page and log regions. Keys and mouse clicks
    /// are passed to the view model's commands.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        private void OnKeyDown(object sender, KeyEventArgs e) => (DataContext as MainViewModel)?.KeyDownCommand.Execute(e);

        private void OnMouseDown(object sender, MouseButtonEventArgs e) => (DataContext as MainViewModel)?.MouseDownCommand.Execute(e);
    }
}
