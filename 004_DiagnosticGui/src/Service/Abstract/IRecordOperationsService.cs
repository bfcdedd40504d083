using Diagnostic.Common.Constants;
using Diagnostic.Common.Handler;
using OxyPlot;
using System.Threading.Tasks;

namespace DiagnosticGui.Service.Abstract
{
    public interface IRecordOperationsService : IActivityNotifier
    {
        bool MPCReadingPending { get; set; }

        MPCState MPCState { get; set; }

        /// <summary>
        /// Saves the multi-point calibration values for the given file type.
        /// </summary>
        void MPCSaveValuesWrapper(FileTypeEnum eFileType);

        /// <summary>
        /// isCmd marks a call made from a command rather than the UI.
        /// </summary>
        Task<bool> MPCLoadValuesWrapper(FileTypeEnum eFileType, bool isCmd);

        void MPCRecalculateWrapper(APP_MPE_CalibrationCalculate eRecalculate, bool isCmd);

        /// <summary>
        /// Returns whether initialising every attribute succeeded.
        /// </summary>
        bool DoInitializeAllAttributes();

        /// <summary>
        /// Select the input file to write out the attributes to and (with optional flag) load the file data into the file control.
        /// </summary>
        /// <param name="fileType">The <see cref="FileTypeEnum"/> file type.</param>
        /// <param name="boolOptionalUpdateFileControl">Optional <see cref="bool"/> load the file into the <see cref="OutputFileControl"/>.</param>
        /// <returns>Return success of selecting a file.</returns>
        bool SelectExistingFile(FileTypeEnum fileType, bool boolOptionalUpdateFileControl = false);

        /// <summary>
        /// Write all attributes from file to the device.
        /// </summary>
        Task<bool> WriteAllAttributesFromFileToDevice(FileTypeEnum eFileType, bool isCmd = false);

        /// <summary>
        /// Cancel the operations occurring (burning of firmware or log).
        /// </summary>
        void CancelFromDeviceAndWriteToExportFile();

        /// <summary>
        /// Read all attributes from the device and writes their values to a file.
        /// </summary>
        /// <returns>Success of calling the function.</returns>
        bool ReadAttributesFromDeviceAndWriteToExportFile(string stringFile, bool boolOpenFileAfterExport, bool isAutomation, FileTypeEnum eFileType, bool boolSkipLogOutputInitClose = false);

        /// <summary>
        /// isShellFile defaults to true; serialNumber and voltage are written with the plot data.
        /// </summary>
        void ExportPlotData(PlotModel plot, string path, string serialNumber, string voltage, bool isShellFile = true);
    }
}
