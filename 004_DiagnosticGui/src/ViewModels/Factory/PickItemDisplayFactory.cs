/*
 * Turns one entry of a DataField's pick list into a LabelValueViewModel. parameters[0] is the
 * field and parameters[1] is the index.
 */
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Factory;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.ViewModels.Factory
{
    public class PickItemDisplayFactory : IFactory<IDataDisplay>
    {
        #region Implementation of IFactory<out IDataDisplay>

        public IDataDisplay GetInstance(params object[] parameters)
        {
            var dataField = (DataField)parameters[0];
            var pickList = dataField.cPickList;
            // The argument must be a boxed int, or unboxing throws. The index must be in range for
            // Abbreviations, Values and Descriptions alike.
            var i = (int)parameters[1];

            return new LabelValueViewModel
            {
                ItemLabel = pickList.Abbreviations[i],
                ItemValue = pickList.Values[i],
                ToolTip = pickList.Descriptions[i],
                AttributeName = dataField.strNameOriginal
            };
        }

        #endregion
    }
}
