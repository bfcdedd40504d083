using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Holds a password entered in the view as plain text.
/// </summary>
public interface IPasswordViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    string? Password { get; set; }
}
