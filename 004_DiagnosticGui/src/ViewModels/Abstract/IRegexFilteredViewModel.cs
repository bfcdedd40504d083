using Diagnostic.Common.ViewModels.Abstract;
using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Restricts the data shown to the attributes whose names match a regular expression.
/// </summary>
public interface IRegexFilteredViewModel : IDataViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Gets or sets the regular expression the attribute names are matched against.
    /// </summary>
    string Pattern { get; set; }
}
