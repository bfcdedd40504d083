/*
 * A text input whose value is picked from a list of label/value items. InitValues fills the list,
 * InitSelectedValue moves the selection to the item whose value text matches the current input,
 * and every update command writes at once, with no key check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Diagnostic.Common.Services.Abstract;
using DynamicData;

namespace DiagnosticGui.ViewModels.Menu
{
    public class LabelPickInputViewModel : LabelTextInputViewModel
    {
        private int selectedIndex;

        public int SelectedIndex
        {
            get => selectedIndex;
            set => SetProperty(ref selectedIndex, value);
        }

        public ObservableCollection<LabelValueViewModel> Values { get; }

        public LabelPickInputViewModel(IDataService dataService) : base(dataService)
        {
            Values = new ObservableCollection<LabelValueViewModel>();
        }

        /// <summary>
        /// Clears the list before adding, so repeated calls replace the items rather than extend
        /// them.
        /// </summary>
        public void InitValues(IEnumerable<LabelValueViewModel> values)
        {
            Values.Clear();
            Values.AddRange(values);
        }

        /// <summary>
        /// Reads the attribute only when no input is held yet. Items are compared by value text
        /// with an ordinal string comparison. If several match, the last one wins; if none match,
        /// SelectedIndex keeps its value.
        /// </summary>
        public void InitSelectedValue()
        {
           if (InputValue == null && DataService.ReadAttribute(AttributeName, out var result, out _))
            {
                InputValue = result.GetValue();
            }
            for (int i = 0; i < Values.Count; i++)
            {
                if (string.Equals(Values[i].ItemValue, InputValue?.ToString()))
                {
                    SelectedIndex = i;
                }
            }
        }

        protected override async void OnUpdateValue(System.EventArgs args)
        {
            await WriteValue();
        }
    }
}
