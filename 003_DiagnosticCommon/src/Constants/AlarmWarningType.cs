namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Error is 0, so an unset value reads as Error, not None. AlarmWarningTypeMax is 5, the count
    /// of members before it. Notice is the lowest severity of a reported message, below Warning.
    /// </summary>
    public enum AlarmWarningType
    {
        Error,
        Alarm,
        Warning,
        Notice,
        None,
        AlarmWarningTypeMax
    }
}
