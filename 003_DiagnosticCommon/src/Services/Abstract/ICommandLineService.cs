/*
 * Holds command-line automation state: settable task flags such as reset, export, import and table
 * recalculation, plus read-only status, source, results, export paths and an error list. Through
 * this interface the export paths and export state can be changed only by their Set methods, and
 * the remaining methods record status or errors to the status window and the diagnostic log.
 */
using System.Collections.Generic;

using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Services.Abstract
{
    public interface ICommandLineService
    {
        bool ContinueProcessing { get; set; }

        bool WaitingForProcessToFinish { get; set; }

        bool ErrorAcknowledged { get; }

        List<string> ErrorList { get; }

        bool Reset { get; set; }

        bool ExportAll { get; set; }

        bool ExportCal { get; set; }

        bool ImportCal { get; set; }

        bool RecalcTable { get; set; }

        bool RecalcFactorTable { get; set; }

        bool IsLoaded { get; }

        string Source { get; }

        string Results { get; }

        string FinalExportPath { get; }

        string InitialExportPath { get; }

        CommandLineState ExportState { get; }

        void SetInitialExportPath(string sInitialExportPath);

        void SetFinalExportPath(string sFinalExportPath);

        void SetCurrentExportState(CommandLineState eExportState);

        void DoReset();

        void SetStatusAndDiagnosticLog(string Function, string Status);

        void SetStatusWindowErrorAndAddToDiagnosticLog(string Function, string Error);

        void AddMPCAutomationErrorAndDiagnosticLog(string callingFunction, string message);
    }
}
