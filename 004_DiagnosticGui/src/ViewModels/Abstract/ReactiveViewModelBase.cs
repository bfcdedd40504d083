/*
 * ReactiveUI base whose OnError logs the exception and its message under the caller's member name,
 * supplied by CallerMemberName when none is passed.
 */
using System;
using System.Runtime.CompilerServices;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using ReactiveUI;

namespace DiagnosticGui.ViewModels.Abstract;

public abstract class ReactiveViewModelBase : ReactiveObject, IErrorHandler
{
    public void OnError(Exception exception, [CallerMemberName] string callerName = "")
    {
        LogFile.LogError(callerName, exception.Message, exception);
    }
}
