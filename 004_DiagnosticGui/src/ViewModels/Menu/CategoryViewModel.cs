/*
 * A reactive menu category with a bindable display name and an attribute array; Load hands that
 * array to the data provider, which must also be an ILoader.
 */
using Diagnostic.Common.Loading;
using Diagnostic.Common.ViewModels.Abstract;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using ReactiveUI;


namespace DiagnosticGui.ViewModels.Menu
{
    public class CategoryViewModel : ReactiveDataViewModel<ViewModelBase>
    {
        private string name;
        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }

        public object[] Attributes { get; set; }


        /// <summary>
        /// Null when the provider given to the constructor is not an ILoader, and Load then throws
        /// a NullReferenceException.
        /// </summary>
        protected ILoader Loader => DataProvider as ILoader;

        public CategoryViewModel(IDataProvider<ViewModelBase> dataProvider) : base(dataProvider)
        {
        }

        public void Load()
        {
            Loader.Load(Attributes);
        }
    }
}
