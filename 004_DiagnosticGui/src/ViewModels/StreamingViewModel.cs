/*
 * View model for a streaming screen whose commands start and stop a transfer through the injected
 * controller, reset eight stream register values, open the application log and list COM ports.
 * Start and Stop take opposite enabled states from the shared StreamDetails.StreamingIsActive
 * flag, and both are registered with ObservesProperty on that flag. File selection is overridden
 * to pick a folder, and the chosen path goes into the shared stream file details.
 */
namespace DiagnosticGui.ViewModels
{
    using System.Windows.Input;
    using Diagnostic.Common;
    using Diagnostic.Common.Command;
    using Diagnostic.Common.Constants;
    using Diagnostic.Common.Controller.Abstract;
    using Diagnostic.Common.Services.Abstract;
    using Diagnostic.Common.ViewModels.Abstract;
    using DiagnosticGui.Service.Abstract;
    using DiagnosticGui.ViewModels.Abstract;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Reflection;
    using Prism.Services.Dialogs;
    public class StreamingViewModel : FileInputNavigationViewModelBase
    {
        public ICommand ViewLogFileCommand { get; }
        public ICommand StreamComPortsCommand { get; }
        public ICommand StartStreamCommand { get; }
        public ICommand StopStreamCommand { get; }
        public ICommand ClearValuesCommand { get; }
        /// <summary>
        /// Details, Filter, Extension and Message feed the base class's file handling; here Message
        /// is also the folder dialog's prompt in OnSelectFile.
        /// </summary>
        protected override IFilePathViewModel Details => ApplicationService.StreamFileDetails;
        protected override string Filter => "Excel Attribute Database files (*.csv)|*.csv";
        protected override string Extension => "*.csv";
        protected override string Message => "Select the directory to store STREAM.CSV files";

        /// <summary>
        /// Owns the actual streaming work; this class only forwards Begin and Cancel to it and
        /// returns the Tasks they produce.
        /// </summary>
        private readonly ITransferController<StreamingViewModel> streamingController;
        public StreamingViewModel(
            IApplicationService applicationService, 
            ITransferController<StreamingViewModel> streamingController,
            IUserMessageService userMessageService,
            IWindowService windowService)
            : base(applicationService, userMessageService, windowService)
        {
            this.streamingController = streamingController;
            this.ViewLogFileCommand = new AsyncCommand(this.OnViewLogFile, this);
            this.StreamComPortsCommand = new AsyncCommand(this.OnStreamComPorts);
            // Can execute only while streaming is inactive, so a second Start during an active
            // stream is refused at the command.
            this.StartStreamCommand = new AsyncCommand(this.OnStartStream, () => !this.ApplicationService.StreamDetails.StreamingIsActive).ObservesProperty(() => this.ApplicationService.StreamDetails.StreamingIsActive);
            // The reverse condition of Start: Stop is available only while streaming is active.
            this.StopStreamCommand = new AsyncCommand(this.OnStopStream, () => this.ApplicationService.StreamDetails.StreamingIsActive).ObservesProperty(() => this.ApplicationService.StreamDetails.StreamingIsActive);
            this.ClearValuesCommand = new AsyncCommand(this.OnClearValues, this);

        }

        /// <summary>
        /// Sets all eight registers synchronously and returns a completed Task to match the
        /// Task-returning delegate that AsyncCommand takes.
        /// </summary>
        private Task OnClearValues()
        {
            this.ApplicationService.StreamRegisterDetails.Register1 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register2 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register3 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register4 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register5 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register6 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register7 = Constant.DefaultValue;
            this.ApplicationService.StreamRegisterDetails.Register8 = Constant.DefaultValue;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Picks a folder rather than a file, opening the dialog at the current path. Any result
        /// other than OK leaves Details.FilePath unchanged.
        /// </summary>
        protected override void OnSelectFile()
        {
            var result = this.WindowService.SelectFolderDialog(Message, this.Details.FilePath);
            if (result.Result == ButtonResult.OK)
                this.Details.FilePath = result.Parameters.GetValue<string>("Constants.FilePath");
        }

        private Task OnStartStream()
        {
            return this.streamingController.Begin();
        }

        private Task OnStopStream()
        {
            return this.streamingController.Cancel();
        }

        private Task OnViewLogFile()
        {
            // The name is captured before StartNew, because inside the lambda GetCurrentMethod
            // would report the lambda's own method and not OnViewLogFile.
            string function = MethodBase.GetCurrentMethod().Name;
            // The logging and the file opening run as a separate task, and the command awaits that
            // task.
            return Task.Factory.StartNew(() =>
            {
                ///output on function
                clsConfig.OutputFunction(function, false);
                this.ApplicationService.ViewFile(FileTypeEnum.APPLICATION_LOG_FILE, "");
            });
        }

        private Task OnStreamComPorts()
        {
            // Captured outside the lambda for the same reason as in OnViewLogFile.
            string function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                ///output on function
                clsConfig.OutputFunction(function, false);
                List<string> PortList;
                // Port enumeration and display run inside the started task, not directly in the
                // command handler.
                COMPortFunctions.DisplayAndReturnExtendedCOMPorts(out PortList);
            });
        }
    }
}
