/*
 * Backs the separate log window dialog. It starts from the text passed in by the opener, then
 * appends newly drained console lines on each application update for as long as the dialog is
 * open. Opening and closing are announced through LogWindowVisibilityChanged, so the inline log
 * panel pauses its own draining in the meantime.
 */
using System;
using System.Text;
using Diagnostic.Common.Logging;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Service.Abstract;
using Prism.Events;
using Prism.Services.Dialogs;

namespace DiagnosticGui.ViewModels
{
    public class LogWindowViewModel : DialogViewModelBase
    {
        public LogWindowViewModel(IApplicationService applicationService, IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            this.applicationService = applicationService;
        }
        
        public string Logs { get => logs; set => SetProperty(ref logs, value); }

        #region Private Members

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            
            Logs = parameters.GetValue<string>("NavParam.Param");

            applicationService.OnUpdate += OnUpdate;
            // Raised after subscribing, so the inline panel stops draining only once this window
            // is already listening.
            applicationService.LogWindowVisibilityChanged?.Invoke(this, true);
        }

        public override void OnDialogClosed()
        {   
            base.OnDialogClosed();
            
            applicationService.OnUpdate -= OnUpdate;
            applicationService.LogWindowVisibilityChanged?.Invoke(this, false);
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            // get the output from the log file and then print it in the console window
            // we return and clear the global console list so it doesn't get printed repeatedly in the window
            string[] views = LogFile.ReturnAndClearConsoleList();

            var builder = new StringBuilder();
            foreach (string s in views)
            {
                builder.AppendLine(s);
            }
            
            // Same trimming as the inline panel: the field is cut to its last 5000 characters,
            // without notification, before the new block is appended.
            if (Logs.Length + builder.Length > LogFile.MaxLength)
            {
                logs = logs.Substring(Math.Max(0, logs.Length - 5000));
            }

            Logs += builder;
        }

        private string logs = "";
        private readonly IApplicationService applicationService;

        #endregion
    }
}
