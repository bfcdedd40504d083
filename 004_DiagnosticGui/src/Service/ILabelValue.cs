/*
 * Pairs a nullable label and tool tip with an untyped value.
 */
namespace DiagnosticGui.Service;

public interface ILabelValue
{
    string? Label { get; set; }

    string? ToolTip { get; set; }

    object? Value { get; set; }
}
