using System;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Prism.Events;
using Prism.Services.Dialogs;

namespace Diagnostic.Common.ViewModels.Abstract
{
    /// <summary>
    /// Base of the view models shown through the dialog service. The dialog closes when the view
    /// model raises RequestClose, or when a DialogEvent asks for Close while it is open.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase, IDialogAware
    {
        protected DialogViewModelBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // The aggregator holds the handler weakly, so a closed dialog is still collected.
            EventAggregator.GetEvent<DialogEvent>().Subscribe(OnDialogEvent);
        }

        protected IEventAggregator EventAggregator { get; }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public event Action<IDialogResult> RequestClose;

        public virtual bool CanCloseDialog() => true;

        /// <summary>
        /// The title comes from "NavParams.Title" when the caller gives one.
        /// </summary>
        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters != null && parameters.ContainsKey(NavParams.Title))
            {
                Title = parameters.GetValue<string>(NavParams.Title);
            }

            isOpen = true;
        }

        public virtual void OnDialogClosed()
        {
            isOpen = false;
        }

        protected void RaiseRequestClose(IDialogResult result)
        {
            RequestClose?.Invoke(result);
        }

        private void OnDialogEvent(DialogEventArgs args)
        {
            if (isOpen && args.Action == WindowAction.Close)
            {
                RaiseRequestClose(new DialogResult(ButtonResult.None, args.Parameters));
            }
        }

        private string title;
        private bool isOpen;
    }
}
