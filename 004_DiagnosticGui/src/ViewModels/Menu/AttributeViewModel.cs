/*
 * Wraps one DataField as an editable suggestion entry whose Type is always Attribute, which lets
 * the autocomplete search tell it apart from operator entries.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// Suggestion entry for one device attribute; the setters write straight into the shared
    /// DataField and replace its (immutable) ID list.
    /// </summary>
    internal class AttributeViewModel : ViewModelBase, IHintDisplay
    {
        private DataField dataField;

        /// <summary>
        /// Hint mirrors Name, so renaming the field also changes what the search matches.
        /// </summary>
        public string Hint => dataField.strNameOriginal;
        public HintType Type => HintType.Attribute;

        public string Name
        {
            get => dataField.strNameOriginal;
            set => SetProperty(ref dataField.strNameOriginal, value);
        }

        public byte ClassId
        {
            get => dataField.cIDList.ClassID;
            // Each ID setter builds a new clsIDList with one component swapped: setting ClassId to
            // 5 on IDs (1, 2, 3) yields (5, 2, 3).
            set => SetProperty(ref dataField.cIDList, new clsIDList(value, dataField.cIDList.InstanceID, dataField.cIDList.AttributeID));
        }

        public byte AttributeID
        {
            get => dataField.cIDList.AttributeID;
            set => SetProperty(ref dataField.cIDList, new clsIDList(dataField.cIDList.ClassID, dataField.cIDList.InstanceID, value));
        }

        public byte InstanceID
        {
            get => dataField.cIDList.InstanceID;
            set => SetProperty(ref dataField.cIDList, new clsIDList(dataField.cIDList.ClassID, value, dataField.cIDList.AttributeID));
        }

        public string Notes
        {
            get => dataField.strNotes;
            set => SetProperty(ref dataField.strNotes, value);
        }

        public AttributeViewModel(DataField dataField) => this.dataField = dataField;
    }
}
