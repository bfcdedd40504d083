/*
 * Receives exceptions, with an optional caller name that defaults to an empty string.
 */
using System;

namespace Diagnostic.Common.Handler
{
    public interface IErrorHandler
    {
        void OnError(Exception exception, string callerName = "");
    }
}
