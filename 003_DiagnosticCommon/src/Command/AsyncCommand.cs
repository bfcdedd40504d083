/*
 * Wraps an asynchronous delegate as a Prism command. Execute starts ExecuteAsync and passes its
 * task to FireAndForget, which sends any exception to the optional error handler. While the
 * delegate runs, IsActive is true, so CanExecute returns false and repeated invocations are
 * ignored until it finishes.
 */
using Diagnostic.Common.Handler;
using Prism.Commands;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Diagnostic.Common.Command
{
    public class AsyncCommand : DelegateCommandBase
    {
        private readonly Func<Task> execute;
        private Func<bool> canExecute;
        private readonly IErrorHandler errorHandler;

        public AsyncCommand(Func<Task> execute) : this(execute, () => true, null)
        {

        }

        public AsyncCommand(Func<Task> execute, IErrorHandler errorHandler = null) : this(execute, () => true, errorHandler)
        {
        }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.errorHandler = errorHandler;
        }

        protected override bool CanExecute(object parameter)
        {
            // A null canExecute counts as true, so a command built without one is blocked only by
            // IsActive.
            return !IsActive && (canExecute?.Invoke() ?? true);
        }

        protected override void Execute(object parameter)
        {
            ExecuteAsync().FireAndForget(errorHandler);
        }

        protected async Task ExecuteAsync()
        {
            if (CanExecute(null))
            {
                try
                {
                    // IsActive is set before RaiseCanExecuteChanged so bound controls re-query
                    // CanExecute and see the command disabled for the whole await.
                    IsActive = true;
                    RaiseCanExecuteChanged();
                    await execute();
                }
                finally
                {
                    IsActive = false;
                }
            }

            // Runs whether or not the delegate ran, after IsActive is back to false; if execute
            // throws, the exception leaves through finally and this line is not reached.
            RaiseCanExecuteChanged();
        }

        public AsyncCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public AsyncCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            // The compiled expression replaces canExecute, and the properties it reads are
            // observed so their changes raise CanExecuteChanged.
            canExecute = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }

    }
}
