// Stand-in for Prism's DialogService (the Prism library is not served by the package registry here): only the members this program calls.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Shows a dialog: creates the registered dialog window and the view registered under the
    /// dialog's name with its view model, calls OnDialogOpened, and on closing asks CanCloseDialog,
    /// then calls OnDialogClosed and hands the result to the callback. A derived service can change
    /// where the view is placed (ConfigureDialogWindowProperties).
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerProvider containerProvider;

        public DialogService(IContainerProvider containerProvider)
        {
            this.containerProvider = containerProvider;
        }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            ShowDialogInternal(name, parameters, callback, false);
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            ShowDialogInternal(name, parameters, callback, true);
        }

        protected virtual void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool isModal)
        {
            parameters ??= new DialogParameters();

            var window = CreateDialogWindow();
            ConfigureDialogWindowEvents(window, callback);
            ConfigureDialogWindowContent(name, window, parameters);

            if (isModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        protected virtual IDialogWindow CreateDialogWindow()
        {
            return containerProvider.Resolve<IDialogWindow>();
        }

        /// <summary>
        /// Creates the dialog's view and view model and opens the view model with the parameters.
        /// </summary>
        protected virtual void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters)
        {
            var content = containerProvider.Resolve(typeof(object), dialogName);
            if (!(content is FrameworkElement dialogContent))
            {
                throw new InvalidOperationException($"The dialog '{dialogName}' must be a FrameworkElement.");
            }

            ViewModelRegistry.AutoWire(dialogContent, containerProvider);
            if (!(dialogContent.DataContext is IDialogAware viewModel))
            {
                throw new InvalidOperationException($"The view model of dialog '{dialogName}' must implement IDialogAware.");
            }

            viewModel.OnDialogOpened(parameters);
            ConfigureDialogWindowProperties(window, dialogContent, viewModel);
        }

        /// <summary>
        /// Puts the view into the window, with its view model as the window's DataContext, its Title
        /// bound to the window title, and the active window as owner.
        /// </summary>
        protected virtual void ConfigureDialogWindowProperties(IDialogWindow window, FrameworkElement dialogContent, IDialogAware viewModel)
        {
            window.Content = dialogContent;
            window.DataContext = viewModel;

            if (window is Window dialogWindow)
            {
                if (BindingOperations.GetBindingBase(dialogWindow, Window.TitleProperty) == null)
                {
                    dialogWindow.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
                }
            }

            if (window.Owner == null)
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && !ReferenceEquals(owner, window))
                {
                    window.Owner = owner;
                }
            }
        }

        protected virtual void ConfigureDialogWindowEvents(IDialogWindow window, Action<IDialogResult> callback)
        {
            Action<IDialogResult> requestCloseHandler = result =>
            {
                void Close()
                {
                    window.Result = result;
                    window.Close();
                }

                // A view model may ask to close from a worker thread; the window closes on its own.
                if (window is DispatcherObject dispatcherObject && !dispatcherObject.CheckAccess())
                {
                    dispatcherObject.Dispatcher.Invoke(Close);
                }
                else
                {
                    Close();
                }
            };

            RoutedEventHandler loadedHandler = null;
            loadedHandler = (sender, e) =>
            {
                window.Loaded -= loadedHandler;
                GetViewModel(window).RequestClose += requestCloseHandler;
            };
            window.Loaded += loadedHandler;

            CancelEventHandler closingHandler = (sender, e) =>
            {
                if (!GetViewModel(window).CanCloseDialog())
                {
                    e.Cancel = true;
                }
            };
            window.Closing += closingHandler;

            EventHandler closedHandler = null;
            closedHandler = (sender, e) =>
            {
                window.Closed -= closedHandler;
                window.Closing -= closingHandler;

                var viewModel = GetViewModel(window);
                viewModel.RequestClose -= requestCloseHandler;
                viewModel.OnDialogClosed();

                window.Result ??= new DialogResult();
                callback?.Invoke(window.Result);

                window.DataContext = null;
                window.Content = null;
            };
            window.Closed += closedHandler;
        }

        private static IDialogAware GetViewModel(IDialogWindow window)
        {
            return (IDialogAware)window.DataContext;
        }
    }
}
