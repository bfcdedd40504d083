using Diagnostic.Common.Constants;
using System.ComponentModel;

namespace DiagnosticGui.ViewModels.Abstract;

/// <summary>
/// Lets the view pick view models by the device types they support.
/// </summary>
public interface IDeviceTypeViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Gets the array of supported <see cref="DeviceType"/> for this view model.
    /// </summary>
    DeviceType[] Devices { get; }
}
