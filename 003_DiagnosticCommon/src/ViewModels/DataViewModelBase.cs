using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.ViewModels.Abstract;

namespace Diagnostic.Common.ViewModels
{
    public abstract class DataViewModelBase : ViewModelBase, IDataAttribute
    {
        public string Name { get; set; }

        public string AttributeName { get; set; }

        public DataField DataField { get; set; }
    }
}
