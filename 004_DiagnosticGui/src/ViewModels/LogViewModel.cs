/*
 * Keeps a growing text copy of the application's console log for an inline log panel, and can open
 * the same text in a separate log window. On each OnUpdate event from the application service it
 * drains the pending console lines from LogFile and appends them to Logs. Draining clears the
 * shared list, so only one reader should take it at a time. While the log window reports itself
 * visible, this view model stops listening, and it listens again once the window closes.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;

namespace DiagnosticGui.ViewModels
{
    public class LogViewModel : RegionViewModelBase
    {
        public LogViewModel(IApplicationService applicationService, IWindowService windowService)
        {
            this.applicationService = applicationService;
            this.windowService = windowService;
            KeepAlive = true;

            ToggleLogsCommand = new AsyncCommand(OnToggleLog);
            ToggleLogsWindowsCommand = new AsyncCommand(OnToggleWindow);

            applicationService.OnUpdate += OnUpdate;
            applicationService.LogWindowVisibilityChanged += LogWindowVisibilityChanged;
        }

        /// <summary>
        /// LogWindowViewModel raises this with true when its dialog opens and false when it closes;
        /// detaching here leaves the window as the only consumer of the cleared console list while
        /// it is open.
        /// </summary>
        private void LogWindowVisibilityChanged(object sender, bool isVisible)
        {
            IsWindowActive = isVisible;

            if (isVisible)
            {
                applicationService.OnUpdate -= OnUpdate;
            }
            else
            {
                applicationService.OnUpdate += OnUpdate;
            }
        }

        public string Logs
        {
            get => logs;
            set => SetProperty(ref logs, value);
        }

        public Visibility LogVisibility
        {
            get => logVisibility;
            set => SetProperty(ref logVisibility, value);
        }

        public bool IsWindowActive
        {
            get => isWindowActive;
            set => SetProperty(ref isWindowActive, value);
        }

        public ICommand ToggleLogsCommand { get; }
        public ICommand ToggleLogsWindowsCommand { get; }

        #region Private Members

        private Task OnToggleWindow()
        {
            // The dialog is found by the name LogWindowViewModel and receives the current Logs
            // under NavParam.Param, which that view model reads in OnDialogOpened to start from
            // the same text.
            windowService.Show("LogWindowViewModel", new Prism.Services.Dialogs.DialogParameters
            {
                {"NavParams.Size", SizeToContent.Manual },
                {"NavParam.Param", Logs }
            }, null);
            
            return Task.CompletedTask;
        }

        private Task OnToggleLog()
        {
            // The initial value is Collapsed, so the first toggle shows the panel.
            LogVisibility = LogVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            return Task.CompletedTask;
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            try
            {
                // get the output from the log file and then print it in the console window
                // we return and clear the global console list so it doesn't get printed repeatedly in the window
                string[] views = LogFile.ReturnAndClearConsoleList();
                
                var builder = new StringBuilder();
                foreach (string s in views)
                {
                    builder.AppendLine(s);
                }

                // When the combined length would exceed LogFile.MaxLength, only the last 5000
                // characters (or fewer, if the text is shorter) are kept before appending.
                if (Logs.Length + builder.Length > LogFile.MaxLength)
                {
                    // Writes the field rather than the property, so no change notification fires
                    // for the trimmed text; the Logs += below raises one notification for the
                    // result. For example, 8000 characters are cut to the substring starting at
                    // index 3000.
                    logs = logs.Substring(Math.Max(0, logs.Length - 5000));
                }

                Logs += builder;
            }
            catch (Exception ex)
            {
                // Any failure while reading or appending is logged and swallowed, so the update
                // handler does not pass an exception back to the event's raiser.
                LogFile.LogError(MethodBase.GetCurrentMethod().Name, ex.Message, ex, false);
            }
        }

        private string logs = "";
        private Visibility logVisibility = Visibility.Collapsed;
        private readonly IApplicationService applicationService;
        private readonly IWindowService windowService;
        private bool isWindowActive;

        #endregion
    }
}
