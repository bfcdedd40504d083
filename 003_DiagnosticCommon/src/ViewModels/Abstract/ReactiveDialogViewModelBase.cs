using System;
using System.Runtime.CompilerServices;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Prism.Events;
using Prism.Services.Dialogs;
using ReactiveUI;

namespace Diagnostic.Common.ViewModels.Abstract
{
    /// <summary>
    /// Dialog base for view models built on ReactiveUI. The border flags tell the dialog window
    /// which edges the user may drag.
    /// </summary>
    public abstract class ReactiveDialogViewModelBase : ReactiveObject, IDialogAware, IErrorHandler
    {
        protected ReactiveDialogViewModelBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // The aggregator holds the handler weakly, so a closed dialog is still collected.
            EventAggregator.GetEvent<DialogEvent>().Subscribe(OnDialogEvent);
        }

        protected IEventAggregator EventAggregator { get; }

        public string Title
        {
            get => title;
            set => this.RaiseAndSetIfChanged(ref title, value);
        }

        public bool IsBorderCornersEnabled
        {
            get => isBorderCornersEnabled;
            set => this.RaiseAndSetIfChanged(ref isBorderCornersEnabled, value);
        }

        public bool IsBorderResizeWidthEnabled
        {
            get => isBorderResizeWidthEnabled;
            set => this.RaiseAndSetIfChanged(ref isBorderResizeWidthEnabled, value);
        }

        public bool IsBorderResizeHeightEnabled
        {
            get => isBorderResizeHeightEnabled;
            set => this.RaiseAndSetIfChanged(ref isBorderResizeHeightEnabled, value);
        }

        public event Action<IDialogResult> RequestClose;

        public virtual bool CanCloseDialog() => true;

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

        public void OnError(Exception exception, [CallerMemberName] string callerName = "")
        {
            LogFile.LogError(callerName, exception.Message, exception);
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
        private bool isBorderCornersEnabled;
        private bool isBorderResizeWidthEnabled;
        private bool isBorderResizeHeightEnabled;
        private bool isOpen;
    }
}
