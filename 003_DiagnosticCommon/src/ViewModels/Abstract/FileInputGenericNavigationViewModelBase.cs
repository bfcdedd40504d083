using System.Windows.Input;
using Diagnostic.Common.Services.Abstract;
using Prism.Commands;

namespace Diagnostic.Common.ViewModels.Abstract
{
    /// <summary>
    /// Page with a file path input: a command to pick the file and one to show it. Subclasses name
    /// the details holding the path and the file dialog's filter, extension and message.
    /// </summary>
    public abstract class FileInputGenericNavigationViewModelBase : NavigationViewModelBase
    {
        protected FileInputGenericNavigationViewModelBase(IUserMessageService userMessageService,
            IWindowService windowService)
        {
            UserMessageService = userMessageService;
            WindowService = windowService;

            SelectFileCommand = new DelegateCommand(OnSelectFile);
            OpenFileCommand = new DelegateCommand(OnOpenFile);
        }

        public IUserMessageService UserMessageService { get; }

        public IWindowService WindowService { get; }

        public ICommand SelectFileCommand { get; protected set; }

        public ICommand OpenFileCommand { get; protected set; }

        protected abstract IFilePathViewModel Details { get; }

        protected abstract string Filter { get; }

        protected abstract string Extension { get; }

        protected abstract string Message { get; }

        /// <summary>
        /// The path changes only when the dialog returns OK.
        /// </summary>
        protected virtual void OnSelectFile()
        {
            var result = WindowService.SelectFileDialog(Message, Extension, Filter, Details.FilePath);

            if (result.Result == Prism.Services.Dialogs.ButtonResult.OK)
            {
                Details.FilePath = result.Parameters.GetValue<string>("Constants.FilePath");
            }
        }

        /// <summary>
        /// Shows the file in its folder; a missing file is reported instead.
        /// </summary>
        protected virtual void OnOpenFile()
        {
            if (System.IO.File.Exists(Details.FilePath))
            {
                WindowService.ShowFileFolder(Details.FilePath);
            }
            else
            {
                UserMessageService.ShowFileDoesNotExist(Details.FilePath, "File does not exist");
            }
        }
    }
}
