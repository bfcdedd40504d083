using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using Prism.Mvvm;

namespace Diagnostic.Common.ViewModels.Details
{
    /// <summary>
    /// A file path input whose paths are saved under its own settings section.
    /// </summary>
    public class FileInputDetailsViewModel : BindableBase, IFilePathViewModel, IStoreValues
    {
        public FileInputDetailsViewModel(string section)
        {
            this.section = section;
        }

        [Ignore]
        public string Section => section;

        public string FilePath
        {
            get => filePath;
            set => SetProperty(ref filePath, value);
        }

        public string ExportPath
        {
            get => exportPath;
            set => SetProperty(ref exportPath, value);
        }

        [Ignore]
        public bool IsFilePathEnabled
        {
            get => isFilePathEnabled;
            set => SetProperty(ref isFilePathEnabled, value);
        }

        private readonly string section;
        private string filePath = string.Empty;
        private string exportPath = string.Empty;
        private bool isFilePathEnabled = true;
    }
}
