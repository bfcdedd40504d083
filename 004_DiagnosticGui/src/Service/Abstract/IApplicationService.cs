using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Factory;
using DiagnosticGui.ViewModels.Details;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DiagnosticGui.Service.Abstract;

/// <summary>
/// Central application state shared by view models; as a factory it creates the device
/// communication asynchronously and may yield null.
/// </summary>
public interface IApplicationService : IFactory<Task<IDeviceCommunication?>>
{
    /// <summary>
    /// Handlers are settable properties, so assigning replaces any earlier subscriber.
    /// </summary>
    EventHandler? OnUpdate { get; set; }
    EventHandler<MouseButtonEventArgs>? OnMouseDown { get; set; }
    EventHandler<KeyEventArgs>? OnKeyDown { get; set; }
    /// <summary>
    /// The bool carries the new visibility of the log window.
    /// </summary>
    EventHandler<bool>? LogWindowVisibilityChanged { get; set; }
    /// <summary>
    /// Raised with the new state of the main window.
    /// </summary>
    EventHandler<WindowState>? MainWindowStateChanged { get; set; }

    EventHandler<RoutedEventArgs>? LostFocus { get; set; }

    EventHandler<EventArgs>? LocationChanged { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the application is busy.
    /// </summary>
    bool IsBusy { get; set; }

    /// <summary>
    /// Gets or sets if calibration is active.
    /// </summary>
    bool CalibrationActive { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AttributeGroup"/> used for exporting attributes.
    /// </summary>
    AttributeGroupSelection ExportAttributeGroup { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AttributeGroup"/> used for recording attributes.
    /// </summary>
    AttributeGroupSelection RecordAttributeGroup { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AttributeGroup"/> used for streaming attributes.
    /// </summary>
    AttributeGroupSelection StreamAttributeGroup { get; set; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel FirmwareFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel FirmwareEncryptedFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel AttributesFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel StreamFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="ScriptFileInputDetailsViewModel"/> view model.
    /// </summary>
    ScriptFileInputDetailsViewModel TerminalFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel DataLoggingFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="StateFileInputDetailsViewModel"/> view model.
    /// </summary>
    StateFileInputDetailsViewModel MultipointFileDetails { get; }

    /// <summary>
    /// Gets the <see cref="MultipointDetailsViewModel"/> view model.
    /// </summary>
    MultipointDetailsViewModel MultipointDetails { get; }

    /// <summary>
    /// Gets the <see cref="DataLoggingDetailsViewModel"/> view model.
    /// </summary>
    DataLoggingDetailsViewModel DataLoggingDetails { get; }

    /// <summary>
    /// Gets the <see cref="DeviceDetailsViewModel"/> view model.
    /// </summary>
    DeviceDetailsViewModel DeviceDetails { get; }

    /// <summary>
    /// Gets the <see cref="FirmwareStateDetailsViewModel"/> view model.
    /// </summary>
    FirmwareStateDetailsViewModel FirmwareDetails { get; }

    /// <summary>
    /// Gets the <see cref="ConnectionDetailsViewModel"/> view model.
    /// </summary>
    ConnectionDetailsViewModel ConnectionDetails { get; }

    /// <summary>
    /// Gets the <see cref="ManufacturingDetailsViewModel"/> view model.
    /// </summary>
    ManufacturingDetailsViewModel ManufacturingDetails { get; }

    /// <summary>
    /// Gets the <see cref="LogRegisterDetailsViewModel"/> view model.
    /// </summary>
    LogRegisterDetailsViewModel LogRegisterDetails { get; }

    /// <summary>
    /// Gets the <see cref="StreamRegisterDetailsViewModel"/> view model.
    /// </summary>
    StreamRegisterDetailsViewModel StreamRegisterDetails { get; }

    /// <summary>
    /// Gets the <see cref="StreamDetailsViewModel"/> view modal.
    /// </summary>
    StreamDetailsViewModel StreamDetails { get; }

    /// <summary>
    /// Gets the <see cref="LiveDetailsViewModel"/> view modal.
    /// </summary>
    LiveDetailsViewModel LiveDetails { get; }

    /// <summary>
    /// Gets the <see cref="LiveF4600DetailsViewModel"/> view modal.
    /// </summary>
    LiveF4600DetailsViewModel LiveF4600Details { get; }

    /// <summary>
    /// Gets the <see cref="FieldCharacterizationDetailsViewModel"/> view modal.
    /// </summary>
    FieldCharacterizationDetailsViewModel FieldCharacterizationDetails { get; }

    /// <summary>
    /// Gets the <see cref="ElbowCorrectionDetailsViewModel"/> view modal.
    /// </summary>
    ElbowCorrectionDetailsViewModel ElbowCorrectionDetails { get; }

    /// <summary>
    /// Gets the <see cref="PipeConfigDetailsViewModel"/> view modal.
    /// </summary>
    PipeConfigDetailsViewModel PipeConfigDetails { get; }

    /// <summary>
    /// Gets the <see cref="AuxIODetailsViewModel"/> view modal.
    /// </summary>
    AuxIODetailsViewModel AuxIODetails { get; }

    /// <summary>
    /// Gets the <see cref="LiveRawDetailsViewModel"/> view modal.
    /// </summary>
    LiveRawDetailsViewModel LiveRawDetails { get; }

    /// <summary>
    /// Gets or sets the state of the <see cref="MainWindow"/>.
    /// </summary>
    WindowState WindowState { get; set; }

    /// <summary>
    /// Make sure that the data logging date/time has an update and a log folder;
    /// will also put restrictions on that time period and folder name.
    /// </summary>
    /// <remarks>
    /// This will auto update the folder name controller if:
    /// - The user has changed the log period to something smaller than the current derived log period
    ///     * e.g. log from 3/8/2011 - 3/9/2011 - period of 1 day - folder name of 1_day
    ///     * user changes log to from 3/8/2011 to 3/7/2011 - period of 1 less than 1 day which would
    ///       be folder name of 1_hour or 3_hour - something smaller folder name - would overwrite
    ///       the previous log export if log gathering is not changed.
    /// - The user should be able to update the log period to something smaller than the existing log period.
    /// - The user should not be able to update the log period to something larger than the existing log period
    /// </remarks>
    void VerifyLogFolder();

    /// <summary>
    /// Opens <paramref name="stringOptionalFileToShow"/> if one of the three following conditions are met:
    /// No file to show is defined and boolOpenFileAfterExport is true.
    /// A filename is given, that real file exists and boolOpenFileAfterExport is true.
    /// A filename is given, the real file does not exist but a wildcard-equivalent file does exist.
    /// </summary>
    /// <param name="eFileType">File type to show.</param>
    /// <param name="stringOptionalFileToShow">Optional file to show.</param>
    void ViewFile(FileTypeEnum eFileType, string stringOptionalFileToShow = "");

    /// <summary>
    /// Gets the <see cref="FileControl.OutputFilenameWithRoot"/> for a specific view model.
    /// </summary>
    /// <param name="eFileType">The <see cref="FileTypeEnum"/> of the associated view model.</param>
    /// <param name="stringFolder">String optional folder name.</param>
    /// <returns>The file name.</returns>
    string GetOutputFilename(FileTypeEnum eFileType, string stringFolder = "");

    /// <summary>
    /// Gets the attributes to be output for a given <see cref="FileTypeEnum"/>.
    /// </summary>
    /// <param name="fileType">The <see cref="FileTypeEnum"/>.</param>
    /// <returns>The list of attributes.</returns>
    IEnumerable<string> GetListOfAttributesToOutput(FileTypeEnum fileType);

    /// <summary>
    /// Gets the calibration attributes for the multi-point calibration.
    /// </summary>
    /// <returns>The list of calibration attributes.</returns>
    IEnumerable<string> GetMultipointCalibrationAttributes();

    /// <summary>
    /// Loads the details from file on a background thread then saves it asynchronously to prevent locking the UI.
    /// </summary>
    void SaveDetails();

    /// <summary>
    /// Save the details asynchronously to prevent locking the UI.
    /// </summary>
    /// <param name="token">Optional <see cref="CancellationToken"/>.</param>
    Task SaveDetailsAsync(CancellationToken token = default);

    /// <summary>
    /// Load the details from file on a background thread.
    /// </summary>
    /// <param name="token">Optional <see cref="CancellationToken"/>.</param>
    Task LoadDetailsAsync(CancellationToken token = default);
}
