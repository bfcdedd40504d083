using System.Collections.Generic;
using Diagnostic.Common.Data.Abstract;
using Prism.Mvvm;

namespace DiagnosticGui.ViewModels.Details
{
    /// <summary>
    /// Eight attribute names chosen by the user ("selected attributes"), saved under Section.
    /// </summary>
    public abstract class RegisterDetailsViewModelBase : BindableBase, IStoreValues
    {
        protected RegisterDetailsViewModelBase(string section)
        {
            Section = section;
        }

        [Ignore]
        public string Section { get; }

        public string Register1 { get => register1; set => SetProperty(ref register1, value); }
        public string Register2 { get => register2; set => SetProperty(ref register2, value); }
        public string Register3 { get => register3; set => SetProperty(ref register3, value); }
        public string Register4 { get => register4; set => SetProperty(ref register4, value); }
        public string Register5 { get => register5; set => SetProperty(ref register5, value); }
        public string Register6 { get => register6; set => SetProperty(ref register6, value); }
        public string Register7 { get => register7; set => SetProperty(ref register7, value); }
        public string Register8 { get => register8; set => SetProperty(ref register8, value); }

        /// <summary>
        /// The eight names in order, unset ones included as they are.
        /// </summary>
        public IEnumerable<string> GetPropertyValues()
        {
            return new[] { Register1, Register2, Register3, Register4, Register5, Register6, Register7, Register8 };
        }

        private string register1;
        private string register2;
        private string register3;
        private string register4;
        private string register5;
        private string register6;
        private string register7;
        private string register8;
    }
}
