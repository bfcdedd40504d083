// Stand-in for Prism's DelegateCommand<T> (the Prism library is not served by the package registry here): only the members this program calls.
using System;

namespace Prism.Commands
{
    /// <summary>
    /// Command that passes its parameter, cast to T, to the action and to the optional condition.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        protected override void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }

        protected override bool CanExecute(object parameter)
        {
            return canExecuteMethod((T)parameter);
        }
    }
}
