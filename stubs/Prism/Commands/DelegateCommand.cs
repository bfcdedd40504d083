// Stand-in for Prism's DelegateCommand (the Prism library is not served by the package registry here): only the members this program calls.
using System;
using System.Linq.Expressions;

namespace Prism.Commands
{
    /// <summary>
    /// Command that runs an action, enabled while the optional condition returns true.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        protected override void Execute(object parameter)
        {
            executeMethod();
        }

        protected override bool CanExecute(object parameter)
        {
            return canExecuteMethod();
        }

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }
}
