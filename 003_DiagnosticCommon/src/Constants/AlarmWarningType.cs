namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Error is 0, so an unset value reads as Error, not None. AlarmWarningTypeMax is 4, the count
    /// of members before it.
    /// </summary>
    public enum AlarmWarningType
    {
        Error,
        Alarm,
        Warning,
        None,
        AlarmWarningTypeMax
    }
}
