using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Views.Abstract;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace DiagnosticGui.Service
{
    /// <summary>
    /// The dialog service of the program: Prism's dialog service, which places the dialog's view
    /// inside the dialog window's frame and sizes the window by "NavParams.Size", with the file,
    /// folder, message and input prompts added. A chosen path comes back under
    /// "Constants.FilePath" with ButtonResult.OK.
    /// </summary>
    public class WindowService : DialogService, IWindowService
    {
        public WindowService(IContainerProvider containerProvider) : base(containerProvider)
        {
        }

        /// <summary>
        /// WidthAndHeight, Width and Height apply at once. Manual applies once the window has
        /// sized itself to the view, so it opens at the view's size and can then be resized.
        /// </summary>
        protected override void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters)
        {
            base.ConfigureDialogWindowContent(dialogName, window, parameters);

            if (window is Window dialogWindow && parameters.ContainsKey(NavParams.Size))
            {
                var size = parameters.GetValue<SizeToContent>(NavParams.Size);
                if (size == SizeToContent.Manual)
                {
                    dialogWindow.Loaded += (sender, e) => dialogWindow.SizeToContent = SizeToContent.Manual;
                }
                else
                {
                    dialogWindow.SizeToContent = size;
                }
            }
        }

        /// <summary>
        /// A window with a frame of its own (IDialogCustomContent) keeps it, and the view goes
        /// into the frame.
        /// </summary>
        protected override void ConfigureDialogWindowProperties(IDialogWindow window, FrameworkElement dialogContent, IDialogAware viewModel)
        {
            object frame = window.Content;

            base.ConfigureDialogWindowProperties(window, dialogContent, viewModel);

            if (window is IDialogCustomContent customContent && frame != null && !ReferenceEquals(frame, dialogContent))
            {
                window.Content = frame;
                customContent.CustomContent = dialogContent;
            }
        }

        public IDialogResult SelectFileDialog(string title, string extension, string filter, string currentFolder)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                DefaultExt = extension,
                Filter = filter,
                InitialDirectory = GetFolder(currentFolder)
            };

            return dialog.ShowDialog(Application.Current?.MainWindow) == true
                ? new DialogResult(ButtonResult.OK, new DialogParameters { { "Constants.FilePath", dialog.FileName } })
                : new DialogResult(ButtonResult.Cancel);
        }

        public IDialogResult SelectFolderDialog(string description, string currentFolder)
        {
            var dialog = new OpenFolderDialog
            {
                Title = description,
                InitialDirectory = GetFolder(currentFolder)
            };

            return dialog.ShowDialog(Application.Current?.MainWindow) == true
                ? new DialogResult(ButtonResult.OK, new DialogParameters { { "Constants.FilePath", dialog.FolderName } })
                : new DialogResult(ButtonResult.Cancel);
        }

        /// <summary>
        /// Opens the file's folder in the Explorer with the file selected; a folder path opens the
        /// folder itself.
        /// </summary>
        public void ShowFileFolder(string filePath)
        {
            if (Directory.Exists(filePath))
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + filePath + "\"") { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + filePath + "\"") { UseShellExecute = true });
            }
        }

        public void ShowMessage(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, title));
        }

        /// <summary>
        /// Returns the text entered, or an empty string when the prompt is cancelled.
        /// </summary>
        public string PromptForInput(string prompt, string title)
        {
            string input = string.Empty;

            Application.Current.Dispatcher.Invoke(() =>
            {
                ShowDialog("UserInputDataDialogViewModel", new DialogParameters
                {
                    { "NavParams.Message", prompt },
                    { "NavParams.Title", title },
                    { "NavParams.Size", SizeToContent.WidthAndHeight }
                }, result =>
                {
                    if (result.Result == ButtonResult.OK && result.Parameters.ContainsKey("NavParams.Target"))
                    {
                        input = result.Parameters.GetValue<string>("NavParams.Target");
                    }
                });
            });

            return input ?? string.Empty;
        }

        /// <summary>
        /// The dialogs open in the given folder, or in the folder of the given file.
        /// </summary>
        private static string GetFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            return Directory.Exists(path) ? path : Path.GetDirectoryName(path) ?? string.Empty;
        }
    }
}
