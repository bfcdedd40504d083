namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Stored as short, so every value has to fit in 16 bits signed; 404 and 259 both fit.
    /// </summary>
    public enum ExitCodes : short
    {
        Success = 0,                    // success
        Incorrect = 1,                  // incorrect function
        IncorrectFile = 2,              // file not found
        IncorrectPath = 3,              // path not found
        OpenFileFailed = 4,
        AccessDenied = 5,
        /// <summary>
        /// The values are not in order: 259 comes before 127 and 404, so nothing should assume they
        /// rise.
        /// </summary>
        ProcessStillRunning = 259,
        FileNotFound = 127,             // file not found
        NotFound = 404,                 // not found
    }
}
