namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// The value written to startstreaming; writing 0 stops streaming.
    /// </summary>
    public enum StreamingState
    {
        ActiveOnCoreLogging = 1
    }
}
