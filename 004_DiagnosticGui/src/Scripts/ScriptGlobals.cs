/*
 * Holds a record-operations service and a working-directory path as settable properties, with no
 * logic.
 */
using DiagnosticGui.Service.Abstract;

namespace DiagnosticGui.Scripts
{
    public class ScriptGlobals
    {
        public IRecordOperationsService RecordService { get; set; }
        public string WorkingDir { get; set; }

    }
}
