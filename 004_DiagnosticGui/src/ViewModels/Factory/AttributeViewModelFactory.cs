/*
 * Builds an AttributeViewModel from the DataField passed as the first argument.
 */
using System;
using Diagnostic.Common.Data;
using Diagnostic.Common.Factory;
using DiagnosticGui.ViewModels.Menu;

namespace DiagnosticGui.ViewModels.Factory
{
    internal class AttributeViewModelFactory : IFactory<AttributeViewModel>
    {
        #region Implementation of IFactory<out AttributeViewModel>

        public AttributeViewModel GetInstance(params object[] parameters)
        {
            if (parameters.Length != 0)
            {
                DataField dataField;
                // With no arguments, or a first argument that is not a DataField, control falls
                // through to the throw below.
                if ((dataField = parameters[0] as DataField) != null) return new AttributeViewModel(dataField);
            }

            throw new InvalidOperationException("The parameters are missing");
        }

        #endregion
    }
}
