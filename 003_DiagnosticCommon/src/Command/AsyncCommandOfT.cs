/*
 * Generic form of the async Prism command that passes the command parameter, cast to T, to both
 * delegates. Execute hands ExecuteAsync's task to FireAndForget so failures reach the optional
 * error handler, and IsActive blocks re-entry while the delegate runs. The object overload of
 * CanExecute screens out null for value types before casting.
 */
using Diagnostic.Common.Handler;
using Prism.Commands;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Diagnostic.Common.Command
{
    public class AsyncCommand<T> : DelegateCommandBase
    {
        private readonly Func<T, Task> execute;
        private Func<T, bool> canExecute;
        private readonly IErrorHandler errorHandler;

        public AsyncCommand(Func<T, Task> execute, IErrorHandler errorHandler = null) : this(execute, parameter => true, errorHandler)
        {
        }

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.errorHandler = errorHandler;
        }

        protected override void Execute(object parameter)
        {
            // The cast runs synchronously before ExecuteAsync starts, so a parameter not
            // convertible to T throws to the caller instead of reaching the error handler.
            ExecuteAsync((T)parameter).FireAndForget(errorHandler);
        }

        protected override bool CanExecute(object parameter)
        {
            // default(T) is non-null only for non-nullable value types: for T = int a null
            // parameter returns false here rather than failing on the cast, while for T = int? or
            // a class null passes through.
            if (parameter == null && default(T) != null)
            {
                return false;
            }

            return CanExecute((T)parameter);
        }

        protected async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    IsActive = true;
                    RaiseCanExecuteChanged();
                    await execute(parameter);
                }
                finally
                {
                    IsActive = false;
                }
            }

            RaiseCanExecuteChanged();
        }

        protected bool CanExecute(T parameter)
        {
            // A null canExecute counts as true.
            return !IsActive && (canExecute?.Invoke(parameter) ?? true);
        }

        public AsyncCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public AsyncCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            // The parameterless body is wrapped in a lambda with an unused T parameter, so the
            // compiled condition ignores the command parameter.
            var expression = Expression.Lambda<Func<T, bool>>(canExecuteExpression.Body, Expression.Parameter(typeof(T), "o"));
            canExecute = expression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }
}
