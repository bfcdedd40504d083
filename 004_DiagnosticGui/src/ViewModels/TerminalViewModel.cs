using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Scripts.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Services.Dialogs;
using RoslynPad.Roslyn;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// The terminal in the shell's tool bar: a one-line command box (read "?", write "=", repeat
    /// read "!N", arithmetic, "name:param" commands, inline if) with suggestions and history, and
    /// the terminal script file (ApplicationService.TerminalFileDetails) that runs line by line
    /// through the file script processor. Progress and results go to the log.
    /// </summary>
    internal class TerminalViewModel : FileInputNavigationViewModelBase
    {
        private readonly IScriptProcessor<string[]> fileScriptProcessor;
        private string lastCommandResult;
        private bool isScriptRunning;
        private int scriptProgress;

        public TerminalViewModel(IApplicationService applicationService,
            IUserMessageService userMessageService,
            IWindowService windowService,
            IDataService dataService,
            IFactory<AttributeViewModel> attributeViewModelFactory,
            IScriptProcessor<string> scriptProcessor,
            IScriptProcessor<string[]> fileScriptProcessor) : base(applicationService, userMessageService, windowService)
        {
            this.fileScriptProcessor = fileScriptProcessor;

            CommandInput = new ScriptAutoCompleteViewModel(dataService, attributeViewModelFactory, applicationService,
                scriptProcessor, result => LastCommandResult = result);

            fileScriptProcessor.ActivityHandler += OnScriptActivity;
            fileScriptProcessor.ActivityProgressHandler += OnScriptProgress;

            // The run command stays disabled until the script has finished.
            RunScriptCommand = new AsyncCommand(OnRunScript, this);
            StopScriptCommand = new AsyncCommand(OnStopScript, this);
        }

        /// <summary>
        /// The one-line command box.
        /// </summary>
        public ScriptAutoCompleteViewModel CommandInput { get; }

        public IFilePathViewModel ScriptFileDetails => Details;

        /// <summary>
        /// The result line of the last one-line command.
        /// </summary>
        public string LastCommandResult
        {
            get => lastCommandResult;
            set => SetProperty(ref lastCommandResult, value);
        }

        public bool IsScriptRunning
        {
            get => isScriptRunning;
            set => SetProperty(ref isScriptRunning, value);
        }

        public int ScriptProgress
        {
            get => scriptProgress;
            set => SetProperty(ref scriptProgress, value);
        }

        public ICommand RunScriptCommand { get; }

        public ICommand StopScriptCommand { get; }

        protected override IFilePathViewModel Details => ApplicationService.TerminalFileDetails;

        protected override string Filter => "Script files (*.txt)|*.txt|All files (*.*)|*.*";

        protected override string Extension => ".txt";

        protected override string Message => "Select the terminal script file";

        /// <summary>
        /// The terminal script file opens in the script editor.
        /// </summary>
        protected override void OnOpenFile()
        {
            if (!File.Exists(Details.FilePath))
            {
                UserMessageService.ShowFileDoesNotExist(Details.FilePath, "Terminal Script File does not exist");
                return;
            }

            WindowService.ShowDialog("DiagnosticEditorViewModel", new DialogParameters
            {
                { NavParams.Target, Details.FilePath },
                { NavParams.Host, new RoslynHost() },
                { NavParams.Size, SizeToContent.Manual }
            }, result => { });
        }

        private async Task OnRunScript()
        {
            if (!File.Exists(Details.FilePath))
            {
                UserMessageService.ShowFileDoesNotExist(Details.FilePath, "Terminal Script File does not exist");
                return;
            }

            LogFile.LogInfo(nameof(OnRunScript), "Running terminal script " + Details.FilePath);
            var lines = await Task.Run(() => File.ReadAllLines(Details.FilePath));
            await fileScriptProcessor.ProcessInput(lines);
        }

        private Task OnStopScript()
        {
            fileScriptProcessor.Stop();
            LogFile.LogInfo(nameof(OnStopScript), "Terminal script stopped");
            return Task.CompletedTask;
        }

        private void OnScriptActivity(object sender, ActivityArgs args)
        {
            IsScriptRunning = args.IsActive;
            if (!args.IsActive) ScriptProgress = 0;
        }

        private void OnScriptProgress(object sender, ActivityProgressEventArgs args)
        {
            ScriptProgress = args.ProgressPercentage;
        }
    }
}
