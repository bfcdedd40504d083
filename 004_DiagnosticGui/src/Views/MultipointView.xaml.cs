using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Interaction logic for MultipointView.xaml
    /// </summary>
    public partial class MultipointView : UserControl
    {

        /// <summary>
        /// The constructor only loads the layout; all behaviour lives in the XAML bindings.
        /// </summary>
        public MultipointView()
        {
            // InitializeComponent loads the compiled XAML; named elements are null before it runs.
            InitializeComponent();
        }
    }
}
