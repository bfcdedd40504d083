using Diagnostic.Common.ViewModels.Abstract;
using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Restricts the data shown to the given class, instance and attribute ids.
/// </summary>
public interface IFilteredDataViewModel : IDataViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Gets the list of supported class IDs.
    /// </summary>
    int[] ClassIds { get; set; }

    /// <summary>
    /// Gets the list of supported instance IDs.
    /// </summary>
    int[] InstanceIds { get; set; }

    /// <summary>
    /// Gets the list of supported attributes.
    /// </summary>
    int[] AttributeIds { get; set; }
}
