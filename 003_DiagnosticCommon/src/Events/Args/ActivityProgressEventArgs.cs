/*
 * Adds a text message to standard progress data, passing the percentage and user state unchanged
 * to ProgressChangedEventArgs.
 */
using System.ComponentModel;

namespace Diagnostic.Common.Events.Args
{
    public class ActivityProgressEventArgs : ProgressChangedEventArgs
    {
        public ActivityProgressEventArgs(string message, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            Message = message;
        }

        public string Message { get; }

    }
}
