using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// One choice of a pick list or search result: the label shown, the value written to the
    /// device and the attribute it belongs to.
    /// </summary>
    public class LabelValueViewModel : BindableBase, IDataDisplay
    {
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string AttributeName
        {
            get => attributeName;
            set => SetProperty(ref attributeName, value);
        }

        public DataField DataField
        {
            get => dataField;
            set => SetProperty(ref dataField, value);
        }

        public string ItemLabel
        {
            get => itemLabel;
            set => SetProperty(ref itemLabel, value);
        }

        public string ItemValue
        {
            get => itemValue;
            set => SetProperty(ref itemValue, value);
        }

        public string ToolTip
        {
            get => toolTip;
            set => SetProperty(ref toolTip, value);
        }

        private string name;
        private string attributeName;
        private DataField dataField;
        private string itemLabel;
        private string itemValue;
        private string toolTip;
    }
}
