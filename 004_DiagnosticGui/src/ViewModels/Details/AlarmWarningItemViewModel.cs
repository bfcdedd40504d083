/*
 * Plain serializable record pairing an alarm or warning type with its text value for display.
 */
using Diagnostic.Common.Constants;
using System;

namespace DiagnosticGui.ViewModels.Details
{
    #region[AlarmWarningItemViewModel]
    [Serializable]
    public class AlarmWarningItemViewModel
    {
        public AlarmWarningType Type { get; set; }
        public string Value { get; set; }
    }
    #endregion[AlarmWarningItemViewModel]

}
