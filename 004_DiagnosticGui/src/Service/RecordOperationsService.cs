using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using OxyPlot;
using OxyPlot.Series;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Reads attributes from the device into export files and writes them back from such files
    /// (export, reload, initialize and the multipoint calibration values).
    /// An export file holds the csvFileHeader-tagged attributes as "name, value" lines, then the
    /// column row "Attribute,Value", then one "name,value" row per exported attribute; a reload
    /// writes the rows after the column row back to the device.
    /// </summary>
    public class RecordOperationsService : IRecordOperationsService
    {
        /// <summary>
        /// The column row that separates the header lines from the attribute rows.
        /// </summary>
        public const string ColumnRow = "Attribute,Value";

        private readonly IApplicationService applicationService;
        private readonly IDataService dataService;
        private readonly IWindowService windowService;
        private readonly ICommandLineService commandLineService;
        /// <summary>
        /// The last file chosen through SelectExistingFile, by file type.
        /// </summary>
        private readonly Dictionary<FileTypeEnum, string> selectedFiles = new Dictionary<FileTypeEnum, string>();
        private volatile bool cancelRequested;
        private bool mpcReadingPending;

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public MPCState MPCState { get; set; } = MPCState.NOT_USED;

        /// <summary>
        /// Setting it to true reads the multipoint calibration attributes on a background task;
        /// it returns to false when that read is done.
        /// </summary>
        public bool MPCReadingPending
        {
            get => mpcReadingPending;
            set
            {
                mpcReadingPending = value;
                if (value && MPCState != MPCState.TIMER_WAITING && MPCState != MPCState.TIMER_IN_HANDLER)
                {
                    MPCState = MPCState.TIMER_WAITING;
                    Task.Factory.StartNew(ReadMultipointValues);
                }
            }
        }

        public RecordOperationsService(IApplicationService applicationService, IDataService dataService, IWindowService windowService, ICommandLineService commandLineService)
        {
            this.applicationService = applicationService;
            this.dataService = dataService;
            this.windowService = windowService;
            this.commandLineService = commandLineService;
        }

        public bool ReadAttributesFromDeviceAndWriteToExportFile(string stringFile, bool boolOpenFileAfterExport, bool isAutomation, FileTypeEnum eFileType, bool boolSkipLogOutputInitClose = false)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var success = false;
            cancelRequested = false;
            ActivityHandler?.Invoke(this, new ActivityArgs(true));
            try
            {
                if (dataService.Database == null || !dataService.Database.IsLoaded)
                {
                    LogFile.LogWarning(function, "Attribute Database Not Loaded, Cannot Export Attributes..");
                }
                else
                {
                    var attributes = GetAttributesForFileType(eFileType).ToList();
                    if (!boolSkipLogOutputInitClose)
                    {
                        LogFile.LogInfo(function, $"Exporting {attributes.Count} Attributes to: {stringFile}");
                    }

                    var lines = new List<string>();
                    foreach (var header in dataService.Database.GetDataFieldsByTag("csvFileHeader").Select(x => x.strNameOriginal))
                    {
                        lines.Add(header + ", " + (ReadValue(header, out var value) ? value : "Blank"));
                    }

                    lines.Add(ColumnRow);
                    var failed = 0;
                    for (var i = 0; i < attributes.Count && !cancelRequested; i++)
                    {
                        if (ReadValue(attributes[i], out var value))
                        {
                            lines.Add(attributes[i] + "," + value);
                        }
                        else
                        {
                            failed++;
                            LogFile.LogWarning(function, "Unable to Read " + attributes[i]);
                        }

                        ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs(attributes[i], (i + 1) * 100 / attributes.Count, null));
                    }

                    success = clsConfig.WriteListStringToFile(lines, stringFile) && failed == 0 && !cancelRequested;
                    if (!boolSkipLogOutputInitClose)
                    {
                        LogFile.LogInfo(function, $"Export Complete: {attributes.Count - failed} of {attributes.Count} Attributes" + (cancelRequested ? ", Cancelled" : ""));
                    }

                    if (boolOpenFileAfterExport && !isAutomation)
                    {
                        clsConfig.ShellFile(stringFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.LogError(function, "Error Exporting Attributes to " + stringFile, ex);
            }

            ActivityHandler?.Invoke(this, new ActivityArgs(false));
            return success;
        }

        public async Task<bool> WriteAllAttributesFromFileToDevice(FileTypeEnum eFileType, bool isCmd = false)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (!isCmd && !SelectExistingFile(eFileType))
            {
                return false;
            }

            // A command-line run imports its source file; otherwise the file chosen above.
            var file = isCmd ? commandLineService.Source : selectedFiles.GetValueOrDefault(eFileType);
            if (!clsConfig.IsFileValid(file))
            {
                LogFile.LogWarning(function, "No File Selected to Write to the Device..");
                return false;
            }

            return await Task.Factory.StartNew(() =>
            {
                var success = false;
                ActivityHandler?.Invoke(this, new ActivityArgs(true));
                try
                {
                    // The device values are kept before they are replaced.
                    ReadAttributesFromDeviceAndWriteToExportFile(applicationService.GetOutputFilename(FileTypeEnum.LOG_EXPORT_BEFORE_RELOAD_FILE, applicationService.DataLoggingFileDetails.FilePath), false, true, FileTypeEnum.LOG_EXPORT_BEFORE_RELOAD_FILE, true);
                    ActivityHandler?.Invoke(this, new ActivityArgs(true));
                    success = WriteAttributesFromFile(file);
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function, "Error Writing Attributes from " + file, ex);
                }

                ActivityHandler?.Invoke(this, new ActivityArgs(false));
                return success;
            });
        }

        /// <summary>
        /// Writes every row after the column row of an export file to the device. Attributes that
        /// are not writable (such as the identity) are skipped; the result is false when an
        /// attribute is unknown or a write fails.
        /// </summary>
        public bool WriteAttributesFromFile(string file)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var lines = File.ReadAllLines(file);
            var start = Array.FindIndex(lines, x => x.Trim().Equals(ColumnRow, StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                LogFile.LogWarning(function, $"'{ColumnRow}' Not Found in {file}, Cannot continue..");
                return false;
            }

            int written = 0, skipped = 0, failed = 0;
            for (var i = start + 1; i < lines.Length && !cancelRequested; i++)
            {
                var comma = lines[i].IndexOf(',');
                if (comma <= 0)
                {
                    continue;
                }

                var name = lines[i].Substring(0, comma).Trim();
                var value = lines[i].Substring(comma + 1);
                if (!dataService.Database.GetDatafieldByName(name, out DataField dataField))
                {
                    failed++;
                    LogFile.LogWarning(function, name + " Not Found in Attribute Database");
                }
                else if (!dataField.IsAttributeDefinedAsWritable(false))
                {
                    skipped++;
                }
                else if (dataService.WriteAttribute(dataField, value, false, out _))
                {
                    written++;
                }
                else
                {
                    failed++;
                    LogFile.LogWarning(function, $"Unable to Write {name}: {value}");
                }

                ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs(name, (i - start) * 100 / (lines.Length - start), null));
            }

            LogFile.LogInfo(function, $"Reload from {file}: {written} written, {skipped} read-only skipped, {failed} failed");
            return failed == 0 && !cancelRequested;
        }

        public bool DoInitializeAllAttributes()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var success = false;
            cancelRequested = false;
            ActivityHandler?.Invoke(this, new ActivityArgs(true));
            try
            {
                if (dataService.Database == null || !dataService.Database.IsLoaded)
                {
                    LogFile.LogWarning(function, "Attribute Database Not Loaded, Cannot Initialize Attributes..");
                }
                else
                {
                    // The device values are kept before they are initialized.
                    ReadAttributesFromDeviceAndWriteToExportFile(applicationService.GetOutputFilename(FileTypeEnum.LOG_EXPORT_BEFORE_INIT_FILE, applicationService.DataLoggingFileDetails.FilePath), false, true, FileTypeEnum.LOG_EXPORT_BEFORE_INIT_FILE, true);
                    ActivityHandler?.Invoke(this, new ActivityArgs(true));

                    var fields = dataService.Database.dbMain.Values.Where(x => x.boolIsInit).ToList();
                    var failed = 0;
                    foreach (var dataField in fields)
                    {
                        if (!dataField.IsAttributeDefinedAsWritable(true) || !dataService.WriteAttribute(dataField, dataField.decValInit.ToString(System.Globalization.CultureInfo.InvariantCulture), false, out _))
                        {
                            failed++;
                            LogFile.LogWarning(function, $"Unable to Initialize {dataField.strNameOriginal} to {dataField.decValInit}");
                        }
                    }

                    LogFile.LogInfo(function, $"Initialized {fields.Count - failed} of {fields.Count} INIT Attributes");
                    success = failed == 0;
                }
            }
            catch (Exception ex)
            {
                LogFile.LogError(function, "Error Initializing Attributes", ex);
            }

            ActivityHandler?.Invoke(this, new ActivityArgs(false));
            return success;
        }

        public bool SelectExistingFile(FileTypeEnum fileType, bool boolOptionalUpdateFileControl = false)
        {
            var folder = fileType == FileTypeEnum.FIRMWARE_ENCRYPTED_FILE ? applicationService.FirmwareEncryptedFileDetails.FilePath : applicationService.DataLoggingFileDetails.FilePath;
            var extension = fileType == FileTypeEnum.FIRMWARE_ENCRYPTED_FILE ? "*.enc" : "*.csv";
            var filter = fileType == FileTypeEnum.FIRMWARE_ENCRYPTED_FILE ? "Encrypted firmware files (*.enc)|*.enc" : "CSV files (*.csv)|*.csv";
            var result = windowService.SelectFileDialog("Select the " + fileType + " file", extension, filter, folder);
            if (result.Result != ButtonResult.OK)
            {
                return false;
            }

            var file = result.Parameters.GetValue<string>("Constants.FilePath");
            selectedFiles[fileType] = file;
            if (fileType == FileTypeEnum.FIRMWARE_ENCRYPTED_FILE)
            {
                applicationService.FirmwareEncryptedFileDetails.FilePath = file;
            }
            else if (boolOptionalUpdateFileControl || fileType == FileTypeEnum.RECORDING_FILE)
            {
                clsConfig.ShellFile(file);
            }

            return true;
        }

        public void CancelFromDeviceAndWriteToExportFile()
        {
            cancelRequested = true;
        }

        public void MPCSaveValuesWrapper(FileTypeEnum eFileType)
        {
            ReadAttributesFromDeviceAndWriteToExportFile(applicationService.GetOutputFilename(eFileType), applicationService.DataLoggingDetails.OpenAfterExport, false, eFileType);
        }

        public async Task<bool> MPCLoadValuesWrapper(FileTypeEnum eFileType, bool isCmd)
        {
            return await WriteAllAttributesFromFileToDevice(eFileType, isCmd);
        }

        /// <summary>
        /// Asks the meter to recalculate its calibration factor or table by writing the
        /// calculation to the attribute of the same name, then reads the values again.
        /// </summary>
        public void MPCRecalculateWrapper(APP_MPE_CalibrationCalculate eRecalculate, bool isCmd)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (!dataService.Database.GetDatafieldByName(nameof(APP_MPE_CalibrationCalculate), out DataField dataField))
            {
                LogFile.LogWarning(function, nameof(APP_MPE_CalibrationCalculate) + " Not Found in Attribute Database");
                return;
            }

            if (dataService.WriteAttribute(dataField, ((int)eRecalculate).ToString(), false, out _))
            {
                LogFile.LogInfo(function, "Recalculation Requested: " + eRecalculate);
                MPCReadingPending = true;
            }
            else
            {
                LogFile.LogWarning(function, "Unable to Request Recalculation: " + eRecalculate);
            }
        }

        public void ExportPlotData(PlotModel plot, string path, string serialNumber, string voltage, bool isShellFile = true)
        {
            var lines = new List<string> { "Serial Number," + serialNumber, "Voltage," + voltage };
            foreach (var series in plot.Series.OfType<DataPointSeries>())
            {
                lines.Add(series.Title);
                lines.AddRange(series.Points.Select(x => x.X + "," + x.Y));
            }

            if (clsConfig.WriteListStringToFile(lines, path) && isShellFile)
            {
                clsConfig.ShellFile(path);
            }
        }

        private IEnumerable<string> GetAttributesForFileType(FileTypeEnum eFileType)
        {
            switch (eFileType)
            {
                case FileTypeEnum.MPC_EXPORT_FILE:
                    return dataService.Database.GetListOfMPCImportExportAttributes();
                case FileTypeEnum.MPC_EXPORT_BOTH_MPC_TABLES_TO_FILE:
                    return dataService.Database.GetListOfMPCAllAttributes();
                case FileTypeEnum.FIELDCHAR_EXPORT_FILE:
                    return dataService.Database.GetListOfFieldCharAttributes();
                case FileTypeEnum.ELBOW_EXPORT_FILE:
                    return dataService.Database.GetListOfElbowAttributes();
                case FileTypeEnum.LOG_EXPORT_BEFORE_INIT_FILE:
                case FileTypeEnum.LOG_EXPORT_BEFORE_RELOAD_FILE:
                    return dataService.Database.GetListOfAllAttributes();
                default:
                    return applicationService.GetListOfAttributesToOutput(eFileType);
            }
        }

        private bool ReadValue(string attribute, out string value)
        {
            value = null;
            if (!dataService.ReadAttribute(attribute, out var dataContainer, out _) || dataContainer == null)
            {
                return false;
            }

            value = attribute.Equals(Constant.FirmwareId, StringComparison.OrdinalIgnoreCase) ? dataContainer.FirmwareVersionString() : dataContainer.PrintString();
            return true;
        }

        private void ReadMultipointValues()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            MPCState = MPCState.TIMER_IN_HANDLER;
            try
            {
                LogFile.LogInfo(function, ReadMultipointTable(applicationService.GetMultipointCalibrationAttributes().ToList()) + " Multipoint Calibration Points Read");
            }
            catch (Exception ex)
            {
                LogFile.LogError(function, "Error Reading Multipoint Calibration Attributes", ex);
            }

            mpcReadingPending = false;
            MPCState = MPCState.TIMER_COMPLETE;
        }

        /// <summary>
        /// Fills the data service's multipoint input and output rows, one per table index. Each
        /// attribute is read as its name followed by the index (calvolt0, calvolt1, ...), like the
        /// interpolation table's tablevolt0, until the first attribute of a row cannot be read. The
        /// first three attributes are the input columns (volt, offset, gain), the others the output
        /// columns in their order (time, pulses or device flow, actual or reference flow, temperature).
        /// </summary>
        /// <returns>The number of rows read.</returns>
        private int ReadMultipointTable(List<string> attributes)
        {
            var inputs = new List<ICalibrationItem>();
            var outputs = new List<ICalibrationItem>();
            for (var index = 0; attributes.Count > 0 && ReadValue(attributes[0] + index, out var first); index++)
            {
                var values = attributes.Skip(1).Select(x => ReadValue(x + index, out var value) ? value : null).Prepend(first).ToList();
                inputs.Add(new CalibrationItemInput { CalPoint = index.ToString(), CalVolt = values[0], CalOffset = values.ElementAtOrDefault(1), CalGain = values.ElementAtOrDefault(2) });
                outputs.Add(new CalibrationItemOutput { CalPoint = index.ToString(), CalMeasuredTimeSec = values.ElementAtOrDefault(3), CalMeasuredPulses = values.ElementAtOrDefault(4), CalActualFlowGPM = values.ElementAtOrDefault(5), CalTemperature = values.ElementAtOrDefault(6) });
            }

            if (dataService is ICSVAttributeProvider provider)
            {
                provider.MultipointInputs.Edit(list => { list.Clear(); list.AddRange(inputs); });
                provider.MultipointOutputs.Edit(list => { list.Clear(); list.AddRange(outputs); });
            }

            return inputs.Count;
        }
    }
}
