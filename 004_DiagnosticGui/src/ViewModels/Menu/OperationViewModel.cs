using Diagnostic.Common.Constants;
using Diagnostic.Common.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels.Menu
{
    /// <summary>
    /// The hint is fixed at construction, and the private setter keeps it read-only to bindings;
    /// Type always reports Operation.
    /// </summary>
    internal class OperationViewModel : ViewModelBase, IHintDisplay
    {
        private string hint;

        private string info;

        public HintType Type => HintType.Operation;
        public string Hint
        {
            get => hint;
            private set => SetProperty(ref hint, value);
        }
        
        public string Info
        {
            get => info;
            set => SetProperty(ref info, value);
        }
        public OperationViewModel(string hint)
        {
            Hint = hint;
        }
    }
}
