using System.Collections.Generic;
using System.Windows.Input;
using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Input dialog: shows "NavParams.Message" and a text box labelled "NavParams.Label", filled
    /// from "NavParam.Default" or "NavParams.Target". With "NavParams.Items" the text box is a list
    /// to choose from, starting at "NavParams.ItemsIndex". OK returns the text under
    /// "NavParams.Target" and the chosen index under "NavParams.ItemsIndex".
    /// </summary>
    public class UserInputDataDialogViewModel : DialogViewModelBase
    {
        public UserInputDataDialogViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            OkCommand = new DelegateCommand(() =>
            {
                RaiseRequestClose(new DialogResult(ButtonResult.OK, new DialogParameters
                {
                    { NavParams.Target, HasItems ? (SelectedIndex >= 0 ? Items[SelectedIndex] : string.Empty) : Input },
                    { NavParams.ItemsIndex, SelectedIndex }
                }));
            });
            CancelCommand = new DelegateCommand(() => RaiseRequestClose(new DialogResult(ButtonResult.Cancel)));
        }

        public string Message { get => message; set => SetProperty(ref message, value); }

        public string Label { get => label; set => SetProperty(ref label, value); }

        public string Input { get => input; set => SetProperty(ref input, value); }

        public IList<string> Items { get => items; private set => SetProperty(ref items, value); }

        public bool HasItems => Items != null;

        public int SelectedIndex { get => selectedIndex; set => SetProperty(ref selectedIndex, value); }

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            Message = parameters.GetValue<string>(NavParams.Message);
            Label = parameters.GetValue<string>(NavParams.Label);
            Input = parameters.ContainsKey(NavParams.Default)
                ? parameters.GetValue<string>(NavParams.Default)
                : parameters.GetValue<string>(NavParams.Target);

            if (parameters.ContainsKey(NavParams.Items))
            {
                Items = parameters.GetValue<IList<string>>(NavParams.Items);
                SelectedIndex = parameters.ContainsKey(NavParams.ItemsIndex) ? parameters.GetValue<int>(NavParams.ItemsIndex) : 0;
                RaisePropertyChanged(nameof(HasItems));
            }
        }

        private string message;
        private string label;
        private string input;
        private IList<string> items;
        private int selectedIndex = -1;
    }
}
