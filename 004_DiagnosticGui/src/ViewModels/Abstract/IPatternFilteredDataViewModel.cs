using Diagnostic.Common.ViewModels.Abstract;
using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Markers select which columns of an attribute are shown; ForceReadOnly overrides editability.
/// </summary>
public interface IPatternFilteredDataViewModel : IDataViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Gets or sets the string indicating whether the attribute's type should be dislayed.
    /// </summary>
    string? TypeMarker { get; set; }

    /// <summary>
    /// Gets or sets the string indicating whether the attribute's name should be dislayed.
    /// </summary>
    string? NameMarker { get; set; }

    /// <summary>
    /// Gets or sets the string indicating whether the attribute's value should be dislayed.
    /// </summary>
    string? ValueMarker { get; set; }

    /// <summary>
    /// Gets or sets the string indicating whether the attribute's description should be dislayed.
    /// </summary>
    string? DescriptionMarker { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the view model should set all static text controls as read-only.
    /// </summary>
    bool ForceReadOnly { get; set; }
}
