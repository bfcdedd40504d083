using Diagnostic.Common.Data;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Filters data fields for a card by class and instance ids.
/// </summary>
public interface ICardFilter
{
    /// <summary>
    /// Gets the name of the card.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the count of items that pass the filter.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Gets the list of class IDs the filter allows to be filtered (for display or export).
    /// </summary>
    int[] ClassIds { get; }

    /// <summary>
    /// Gets the list of instance IDs the filter allows to be filtered (for display or export).
    /// </summary>
    int[] InstanceIds { get; }

    /// <summary>
    /// Determines whether the specified <see cref="DataField"/> is filtered or not.
    /// </summary>
    /// <param name="data">The <see cref="DataField"/> to evaluate.</param>
    /// <returns>True if the data should be filtered; otherwise, false.</returns>
    bool FilterData(DataField data);
}
