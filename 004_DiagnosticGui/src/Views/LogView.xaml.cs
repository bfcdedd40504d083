using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Log panel under the pages; it keeps the newest lines in view.
    /// </summary>
    public partial class LogView : UserControl
    {
        public LogView()
        {
            InitializeComponent();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e) => ((TextBox)sender).ScrollToEnd();
    }
}
