// Stand-in for Prism's DelegateCommandBase (the Prism library is not served by the package registry here): only the members this program calls.
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// ICommand base whose Execute and CanExecute are left to the derived command.
    /// CanExecuteChanged is raised on the synchronization context the command was created on, so
    /// a property change on a worker thread still reaches bound controls on the UI thread.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext synchronizationContext;

        protected DelegateCommandBase()
        {
            synchronizationContext = SynchronizationContext.Current;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Marks a command as running; the derived commands set and read it.
        /// </summary>
        public bool IsActive { get; set; }

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            if (synchronizationContext != null && synchronizationContext != SynchronizationContext.Current)
            {
                synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged whenever a property on the expression's path changes, for
        /// example () => Service.Details.IsConnected follows Service, then Details, then IsConnected.
        /// </summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            PropertyObserver.Observe(propertyExpression.Body, RaiseCanExecuteChanged);
        }
    }
}
