/*
 * Three severity values for diagnostic log entries, implicitly numbered 0, 1 and 2.
 */
namespace Diagnostic.Common.Constants
{
    public enum DiagnosticLogEntryType
    {
        INFO,
        WARNING,
        ERROR
    }
}
