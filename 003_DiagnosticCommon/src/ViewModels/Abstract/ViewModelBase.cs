using Prism.Mvvm;

using Diagnostic.Common.Handler;
using System;
using System.Runtime.CompilerServices;
using Diagnostic.Common.Logging;

namespace Diagnostic.Common.ViewModels.Abstract
{
    public abstract class ViewModelBase : BindableBase, IErrorHandler
    {
        public void OnError(Exception exception, [CallerMemberName] string callerName = "")
        {
            LogFile.LogError(callerName, exception.Message, exception);
        }
    }
}
