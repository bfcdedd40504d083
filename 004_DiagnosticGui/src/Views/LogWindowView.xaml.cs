using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Detached log window; it keeps the newest lines in view.
    /// </summary>
    public partial class LogWindowView : UserControl
    {
        public LogWindowView()
        {
            InitializeComponent();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e) => ((TextBox)sender).ScrollToEnd();
    }
}
