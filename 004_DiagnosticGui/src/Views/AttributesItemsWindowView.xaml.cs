using System.Windows.Controls;

namespace DiagnosticGui.Views
{
    /// <summary>
    /// Attribute list dialog: the names found by the search box, and their export to PDF.
    /// </summary>
    public partial class AttributesItemsWindowView : UserControl
    {
        public AttributesItemsWindowView()
        {
            InitializeComponent();
        }
    }
}
