/*
 * Holds a LogInfoOutput target for each of byte dumps, messages and errors; bytes default to file
 * only, the other two to file and screen.
 */
using Diagnostic.Common.Constants;


namespace Diagnostic.Common.Logging
{
    public class clsLogLevel
    {
        public LogInfoOutput eBytes { get; set; }
        public LogInfoOutput eMessages { get; set; }
        public LogInfoOutput eErrors { get; set; }
        public clsLogLevel(LogInfoOutput eBytesOut = LogInfoOutput.FILE_ONLY, LogInfoOutput eMessagesOut = LogInfoOutput.BOTH_FILE_AND_SCREEN, LogInfoOutput eErrorsOut = LogInfoOutput.BOTH_FILE_AND_SCREEN)
        {
            eBytes = eBytesOut;
            eMessages = eMessagesOut;
            eErrors = eErrorsOut;
        }
        /// <summary>
        /// Builds a new instance with the same three targets, so changing the copy leaves this one
        /// untouched.
        /// </summary>
        public clsLogLevel ReturnCopy()
        {
            return new clsLogLevel(eBytes, eMessages, eErrors);
        }
    }
}
