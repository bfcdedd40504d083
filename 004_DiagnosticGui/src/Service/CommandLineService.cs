using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// Command-line automation. The program's arguments name one command and its files:
    ///   export_all &lt;results file&gt;
    ///   export_cal &lt;results file&gt;
    ///   import_cal_export_cal &lt;source file&gt; &lt;results file&gt;
    ///   import_cal_recalc_table_export_cal &lt;source file&gt; &lt;results file&gt;
    ///   import_cal_recalc_factor_table_export_cal &lt;source file&gt; &lt;results file&gt;
    /// The run connects, exports the calibration values before an import to "name_Initial.ext",
    /// imports the source file, asks for the recalculation, exports to "name_Final.ext" (all
    /// attributes for export_all, the calibration attributes otherwise), disconnects, and appends
    /// one row per run to the results file; the program then ends with an ExitCodes value.
    /// Each state reports its status through OnStateStatus (the automation status window).
    /// </summary>
    public class CommandLineService : ICommandLineService
    {
        public const string InitialSuffix = "_Initial";
        public const string FinalSuffix = "_Final";

        private readonly IUserMessageService userMessageService;

        public CommandLineService(IUserMessageService userMessageService)
        {
            this.userMessageService = userMessageService;
        }

        /// <summary>
        /// Called with each state and its new status.
        /// </summary>
        public Action<CommandLineState, CommandLineStateStatus> OnStateStatus { get; set; }

        /// <summary>
        /// Shows a status (function, text); the receiver logs it. Unset, the status is only logged.
        /// </summary>
        public Action<string, string> OnStatus { get; set; }

        /// <summary>
        /// Shows an error (function, text); the receiver logs it. Unset, the error is only logged.
        /// </summary>
        public Action<string, string> OnError { get; set; }

        /// <summary>
        /// Whether the operator has acknowledged the error; unset, an error needs no acknowledgement.
        /// </summary>
        public Func<bool> IsErrorAcknowledged { get; set; }

        public CommandLineCommand Command { get; private set; }

        public ExitCodes ExitCode { get; private set; }

        public bool ContinueProcessing { get; set; }

        public bool WaitingForProcessToFinish { get; set; }

        public bool ErrorAcknowledged => IsErrorAcknowledged?.Invoke() ?? true;

        public List<string> ErrorList { get; } = new List<string>();

        public bool Reset { get; set; }

        public bool ExportAll { get; set; }

        public bool ExportCal { get; set; }

        public bool ImportCal { get; set; }

        public bool RecalcTable { get; set; }

        public bool RecalcFactorTable { get; set; }

        public bool IsLoaded { get; private set; }

        public string Source { get; private set; } = "";

        public string Results { get; private set; } = "";

        public string FinalExportPath { get; private set; } = "";

        public string InitialExportPath { get; private set; } = "";

        public CommandLineState ExportState { get; private set; }

        /// <summary>
        /// The forms the arguments may take, as the unknown-arguments prompt lists them.
        /// </summary>
        public static string ValidArguments => string.Join(Environment.NewLine,
            Enum.GetValues(typeof(CommandLineCommand)).Cast<CommandLineCommand>().Where(x => x != CommandLineCommand.UNKNOWN)
                .Select(x => x + (x.ToString().StartsWith("import_cal") ? " <source file>" : "") + " <results file>"));

        public void SetInitialExportPath(string sInitialExportPath) => InitialExportPath = sInitialExportPath;

        public void SetFinalExportPath(string sFinalExportPath) => FinalExportPath = sFinalExportPath;

        public void SetCurrentExportState(CommandLineState eExportState) => ExportState = eExportState;

        public void DoReset()
        {
            Command = CommandLineCommand.UNKNOWN;
            ExitCode = ExitCodes.Success;
            ContinueProcessing = false;
            WaitingForProcessToFinish = false;
            ErrorList.Clear();
            Reset = false;
            ExportAll = ExportCal = ImportCal = RecalcTable = RecalcFactorTable = false;
            IsLoaded = false;
            Source = Results = InitialExportPath = FinalExportPath = "";
            ExportState = CommandLineState.INITIALIZE;
        }

        public void SetStatusAndDiagnosticLog(string Function, string Status)
        {
            if (OnStatus != null)
                OnStatus(Function, Status);
            else
                LogFile.LogInfo(Function, Status);
        }

        public void SetStatusWindowErrorAndAddToDiagnosticLog(string Function, string Error)
        {
            ErrorList.Add(Error);
            if (OnError != null)
                OnError(Function, Error);
            else
                LogFile.LogErrorNoException(Function, Error);
        }

        /// <summary>
        /// Errors from elsewhere (the communications) count for the run only while one is loaded.
        /// </summary>
        public void AddMPCAutomationErrorAndDiagnosticLog(string callingFunction, string message)
        {
            if (IsLoaded)
                SetStatusWindowErrorAndAddToDiagnosticLog(callingFunction, message);
            else
                LogFile.LogErrorNoException(callingFunction, message);
        }

        /// <summary>
        /// Reads the program's arguments (without the program's name). No arguments leave nothing
        /// loaded. A first argument on drive C: (a file given to the program) is shown and the
        /// program carries on without automation; unknown arguments are shown and the program is
        /// to end at once (COMPLETE_ERROR_EXIT_NOW, ExitCodes.Incorrect).
        /// </summary>
        /// <returns>Whether a command is loaded to run.</returns>
        public bool ParseArguments(string[] arguments)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            DoReset();
            if (arguments == null || arguments.Length == 0)
                return false;

            SetCurrentExportState(CommandLineState.WAIT_FOR_PARAMETERS_TO_PROCESS);
            var passed = string.Join(" ", arguments);
            LogFile.LogInfo(function, "Command Line: " + passed);

            if (arguments[0].StartsWith("C:", StringComparison.OrdinalIgnoreCase))
            {
                userMessageService.ShowCommandLineStartsWithC(passed);
                SetCurrentExportState(CommandLineState.COMPLETE_ERROR_DO_NOT_EXIT);
                return false;
            }

            var command = CommandLineCommand.UNKNOWN;
            var known = Enum.TryParse(arguments[0], false, out command) && command != CommandLineCommand.UNKNOWN &&
                        Enum.IsDefined(typeof(CommandLineCommand), command) && !int.TryParse(arguments[0], out _);
            var import = known && command.ToString().StartsWith("import_cal");
            if (!known || arguments.Length != (import ? 3 : 2))
            {
                userMessageService.ShowUnknownCommandLineArguments(passed, ValidArguments);
                ExitCode = ExitCodes.Incorrect;
                SetCurrentExportState(CommandLineState.COMPLETE_ERROR_EXIT_NOW);
                return false;
            }

            Command = command;
            ExportAll = command == CommandLineCommand.export_all;
            ExportCal = !ExportAll;
            ImportCal = import;
            RecalcTable = command == CommandLineCommand.import_cal_recalc_table_export_cal;
            RecalcFactorTable = command == CommandLineCommand.import_cal_recalc_factor_table_export_cal;
            Source = import ? Path.GetFullPath(arguments[1]) : "";
            Results = Path.GetFullPath(arguments[arguments.Length - 1]);
            IsLoaded = true;
            ContinueProcessing = true;
            SetCurrentExportState(CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT);
            return true;
        }

        /// <summary>
        /// Runs the loaded command through its states, from DISPLAY_VERIFY_INIT_PROCESS_PROMPT to
        /// END_PROGRAM (or UNLOAD_ONLY when processing was stopped), and gives the exit code.
        /// </summary>
        public async Task<ExitCodes> Run(ICommunicationService communicationService, IDataService dataService, IRecordOperationsService recordOperationsService, CancellationToken token)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (!IsLoaded)
                return ExitCode;

            var exportType = ExportAll ? FileTypeEnum.EXPORT_FILE : FileTypeEnum.MPC_EXPORT_FILE;
            var steps = new List<(CommandLineState State, bool Run, ExitCodes Failure, Func<Task<bool>> Step)>
            {
                (CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT, true, ExitCodes.IncorrectFile, () => Task.FromResult(VerifyParameters())),
                (CommandLineState.CREATE_COMMANDLINE_OBJECT, true, ExitCodes.Incorrect, () => Task.FromResult(CreateExportPaths())),
                (CommandLineState.ATTEMPT_CONNECT, true, ExitCodes.NotFound, () => Connect(communicationService, dataService, token)),
                (CommandLineState.EXPORT_INITIAL_VALUES, ImportCal, ExitCodes.OpenFileFailed,
                    () => Task.Run(() => recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(InitialExportPath, false, true, FileTypeEnum.MPC_EXPORT_FILE))),
                (CommandLineState.IMPORT_CALIBRATION_DATA, ImportCal, ExitCodes.IncorrectFile,
                    () => recordOperationsService.MPCLoadValuesWrapper(FileTypeEnum.MPC_EXPORT_FILE, true)),
                (CommandLineState.SEND_RECALCULATE_COMMAND, RecalcTable || RecalcFactorTable, ExitCodes.Incorrect, () => Recalculate(recordOperationsService, token)),
                (CommandLineState.EXPORT_FINAL_DATA, true, ExitCodes.OpenFileFailed,
                    () => Task.Run(() => recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(FinalExportPath, false, true, exportType))),
                (CommandLineState.DISCONNECT, true, ExitCodes.Incorrect, () => communicationService.Disconnect(token)),
                (CommandLineState.VERIFY_OUTPUT_FILE, true, ExitCodes.OpenFileFailed, () => Task.FromResult(VerifyOutputFile())),
                (CommandLineState.APPEND_RESULTS_TO_OUTPUT_FILE, true, ExitCodes.OpenFileFailed, () => Task.FromResult(AppendResults(CommandLineStateStatus.VALID))),
            };

            foreach (var step in steps)
            {
                if (!ContinueProcessing || token.IsCancellationRequested)
                {
                    SetStatusAndDiagnosticLog(function, "Processing stopped at " + step.State);
                    SetCurrentExportState(CommandLineState.UNLOAD_ONLY);
                    return ExitCode;
                }

                SetCurrentExportState(step.State);
                if (!step.Run)
                {
                    OnStateStatus?.Invoke(step.State, CommandLineStateStatus.SKIPPED);
                    continue;
                }

                OnStateStatus?.Invoke(step.State, CommandLineStateStatus.PROCESSING);
                SetStatusAndDiagnosticLog(function, step.State.ToString());
                bool valid;
                try
                {
                    WaitingForProcessToFinish = true;
                    valid = await step.Step();
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function, "Error in " + step.State, ex);
                    valid = false;
                }
                finally
                {
                    WaitingForProcessToFinish = false;
                }

                if (!valid)
                {
                    await Fail(step.State, step.Failure, communicationService, token);
                    return ExitCode;
                }

                OnStateStatus?.Invoke(step.State, CommandLineStateStatus.VALID);
            }

            SetCurrentExportState(CommandLineState.COMPLETE_VALID);
            OnStateStatus?.Invoke(CommandLineState.COMPLETE_VALID, CommandLineStateStatus.VALID);
            SetStatusAndDiagnosticLog(function, Command + " Complete");
            ExitCode = ExitCodes.Success;
            SetCurrentExportState(CommandLineState.END_PROGRAM);
            return ExitCode;
        }

        /// <summary>
        /// The failed state is marked, the operator acknowledges the error, the device is
        /// disconnected and the run is recorded in the results file before the program ends.
        /// </summary>
        private async Task Fail(CommandLineState state, ExitCodes exitCode, ICommunicationService communicationService, CancellationToken token)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            // A step may have set a closer code (a missing results folder is IncorrectPath).
            if (ExitCode == ExitCodes.Success)
                ExitCode = exitCode;
            OnStateStatus?.Invoke(state, CommandLineStateStatus.ERROR);
            SetStatusWindowErrorAndAddToDiagnosticLog(function, $"State {state} failed, cannot continue ({ExitCode}).");

            SetCurrentExportState(CommandLineState.ERROR_WAIT_FOR_ACK);
            while (!ErrorAcknowledged && ContinueProcessing && !token.IsCancellationRequested)
            {
                await Task.Delay(100);
            }

            if (state > CommandLineState.ATTEMPT_CONNECT && state < CommandLineState.DISCONNECT && communicationService.Communication?.IsConnected == true)
            {
                await communicationService.Disconnect(token);
            }

            if (state > CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT)
            {
                AppendResults(CommandLineStateStatus.ERROR);
            }

            SetCurrentExportState(CommandLineState.COMPLETE_ERROR_EVENTUAL_EXIT);
            OnStateStatus?.Invoke(CommandLineState.COMPLETE_ERROR_EVENTUAL_EXIT, CommandLineStateStatus.ERROR);
            SetCurrentExportState(CommandLineState.END_PROGRAM);
        }

        /// <summary>
        /// The source file (for an import) and the results folder must exist.
        /// </summary>
        private bool VerifyParameters()
        {
            if (ImportCal && !File.Exists(Source))
            {
                userMessageService.WarnUnableToLoadSourceFileCommandLineAutomation(Source);
                return false;
            }

            var folder = Path.GetDirectoryName(Results);
            if (!Directory.Exists(folder))
            {
                userMessageService.ShowFolderDoesNotExist(folder, "Command Line");
                ExitCode = ExitCodes.IncorrectPath;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The exports are named after the results file: name_Initial.ext (before an import) and
        /// name_Final.ext.
        /// </summary>
        private bool CreateExportPaths()
        {
            var folder = Path.GetDirectoryName(Results);
            var name = Path.GetFileNameWithoutExtension(Results);
            var extension = Path.GetExtension(Results);
            if (extension.Length == 0)
                extension = ".csv";

            SetInitialExportPath(ImportCal ? Path.Combine(folder, name + InitialSuffix + extension) : "");
            SetFinalExportPath(Path.Combine(folder, name + FinalSuffix + extension));
            return true;
        }

        /// <summary>
        /// Connects unless connected; when no device answers the operator may retry. The attribute
        /// database must be loaded after the connection.
        /// </summary>
        private async Task<bool> Connect(ICommunicationService communicationService, IDataService dataService, CancellationToken token)
        {
            while (communicationService.Communication?.IsConnected != true)
            {
                if (await communicationService.Connect(token))
                    break;

                if (userMessageService.WarnUnableToDetectDeviceForCommandLineAutomation_YesNo()?.Result != ButtonResult.Yes)
                    return false;
            }

            if (dataService.Database == null || !dataService.Database.IsLoaded)
            {
                userMessageService.WarnUnableToLoadDatabaseForCommandLineAutomation();
                ExitCode = ExitCodes.FileNotFound;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks for the table or the factor recalculation and waits until the values are read again.
        /// </summary>
        private async Task<bool> Recalculate(IRecordOperationsService recordOperationsService, CancellationToken token)
        {
            recordOperationsService.MPCRecalculateWrapper(RecalcTable ? APP_MPE_CalibrationCalculate.APPMPECALIBRATION_CALC_TABLE : APP_MPE_CalibrationCalculate.APPMPECALIBRATION_CALC_FACTOR, true);
            while (recordOperationsService.MPCReadingPending && ContinueProcessing && !token.IsCancellationRequested)
            {
                await Task.Delay(100);
            }

            return !token.IsCancellationRequested;
        }

        /// <summary>
        /// The final export must hold the column row of an export file.
        /// </summary>
        private bool VerifyOutputFile()
        {
            return File.Exists(FinalExportPath) &&
                   File.ReadLines(FinalExportPath).Any(x => x.Trim().Equals(RecordOperationsService.ColumnRow, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// One row per run: time, command, source, initial and final export, status, errors.
        /// </summary>
        private bool AppendResults(CommandLineStateStatus status)
        {
            try
            {
                var row = string.Join(",", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Command, Source, InitialExportPath, FinalExportPath, status,
                    string.Join(" | ", ErrorList).Replace(',', ';'));
                File.AppendAllLines(Results, new[] { row });
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogError(MethodBase.GetCurrentMethod().Name, "Unable to Append the Results to " + Results, ex);
                return false;
            }
        }
    }
}
