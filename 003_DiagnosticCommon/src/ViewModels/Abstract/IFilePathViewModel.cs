/*
 * Contract for a view model that holds a file path, an export path and a flag that enables the
 * file path.
 */
using System.ComponentModel;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public interface IFilePathViewModel : INotifyPropertyChanged
    {
        string ExportPath { get; set; }

        string FilePath { get; set; }

        bool IsFilePathEnabled { get; set; }
    }
}
