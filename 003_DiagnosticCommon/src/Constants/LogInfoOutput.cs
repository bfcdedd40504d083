/*
 * Log output destination: none, file, screen or both, numbered 0 to 3.
 */
namespace Diagnostic.Common.Constants
{
    public enum LogInfoOutput
    {
        NONE,
        FILE_ONLY,
        SCREEN_ONLY,
        BOTH_FILE_AND_SCREEN,
    }
}
