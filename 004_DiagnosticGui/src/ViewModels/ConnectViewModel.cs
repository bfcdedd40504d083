/*
 * Backs the connection screen. It holds the lists offered for baud rate, mode and manufacturing
 * step, and wires commands that connect over USB, serial, auto-detect or a selected link,
 * disconnect, and act on the connected device. The connect commands can run only while
 * ApplicationService.ConnectionDetails reports disconnected, and disconnect only while connected,
 * so the enabled buttons follow that one shared state. Device values are read and written through
 * the data service by attribute name, and most device operations mark a log start position before
 * they run and export a device event covering the log written since. Manufacturing step changes
 * from a combo box are checked against the current step, confirmed by the operator when needed,
 * written to the device, and then re-read so the combo shows what the device holds.
 */
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Communication;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Documents.PDF;
using Diagnostic.Common.Events;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.ViewModels.Abstract;
using DiagnosticGui.Constants;
using DiagnosticGui.Service;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Abstract;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Diagnostic.Common.Documents.PDF.Abstract;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Supplies the file-picking settings (Details, Filter, Extension, Message) that the file-input
    /// base class works with, and adds the device connection and export commands on top.
    /// </summary>
    public class ConnectViewModel : FileInputNavigationViewModelBase
    {
        /// <summary>
        /// Services injected through the constructor and kept for the handlers; the window and
        /// application services are reached through the base class as WindowService and
        /// ApplicationService.
        /// </summary>
        private readonly IDataService dataService;
        private readonly IUserMessageService userMessageService;
        private readonly ICommunicationService communicationService;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        private readonly IRecordOperationsService recordOperationsService;

        /// <summary>
        /// Fixed baud rates offered for the serial link, filled once in the constructor from 9600
        /// up to 460800.
        /// </summary>
        public ObservableCollection<int> BaudRate { get; }
        /// <summary>
        /// Every value of the Mode enum, in the order Enum.GetValues returns them, which is
        /// ascending numeric value.
        /// </summary>
        public ObservableCollection<Mode> Modes { get; }
        /// <summary>
        /// Every value of the ManufacturingSteps enum, built the same way as Modes.
        /// </summary>
        public ObservableCollection<ManufacturingSteps> ManufacturingSteps { get; }

        /// <summary>
        /// The four connect commands, DisconnectCommand and the base class's SelectFileCommand get
        /// a can-execute check tied to the connection state; every other command declared here has
        /// none.
        /// </summary>
        public ICommand SelectionChangedCommand { get; }
        public ICommand ManufacturingSelectionChangedCommand { get; }
        public ICommand ConnectUsbCommand { get; }
        public ICommand ConnectSerialCommand { get; }
        public ICommand ConnectDetectCommand { get; }
        public ICommand ConnectSelectCommand { get; }
        public ICommand DisconnectCommand { get; }
        public ICommand TimeoutChangedCommand { get; }
        public ICommand ShowAttributesCommand { get; }
        public ICommand ExportInfoCommand { get; }
        public ICommand RestoreFactoryCommand { get; }
        public ICommand SaveDiagnosticCommand { get; }
        public ICommand WriteMeterTagCommand { get; }

        /// <summary>
        /// The attribute database path state lives in the application service, not in this view
        /// model.
        /// </summary>
        protected override IFilePathViewModel Details => ApplicationService.AttributesFileDetails;
        /// <summary>
        /// Both .enc and .xlsx files can be picked and .enc is the default extension, although
        /// OnOpenFile refuses to open a path ending in .enc.
        /// </summary>
        protected override string Filter => "Attribute Database files (*.enc;*.xlsx)|*.enc;*.xlsx";
        protected override string Extension => "*.enc";
        protected override string Message => "Select the Attribute Database to Load";

        /// <summary>
        /// Stores the services, starts the communication monitor, builds every command, fills the
        /// three lists, and finally starts loading the saved details.
        /// </summary>
        public ConnectViewModel(
            IWindowService windowService,
            IApplicationService applicationService,
            IUserMessageService userMessageService,
            IDataService dataService,
            ICommunicationService communicationService,
            ICommunicationMonitor communicationMonitor,
            IRecordOperationsService recordOperationsService,
            IObserverNotifier<ApplicationStates> applicationNotifier)
            : base(applicationService, userMessageService, windowService)
        {
            this.userMessageService = userMessageService;
            this.communicationService = communicationService;
            this.dataService = dataService;
            this.applicationNotifier = applicationNotifier;
            this.recordOperationsService = recordOperationsService;

            // Started during construction, before any command exists, so monitoring runs as soon
            // as this view model is created.
            communicationMonitor.Start();

            // A selection change saves the application details; this command has no can-execute
            // check.
            SelectionChangedCommand = new AsyncCommand(OnSelectionChanged, this);
            // SelectFileCommand is declared by the base class. Here it is enabled only while
            // disconnected, and ObservesProperty makes Prism re-query CanExecute whenever
            // IsDisconnected changes.
            SelectFileCommand = new DelegateCommand(OnSelectFile, () => ApplicationService.ConnectionDetails.IsDisconnected)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);
            // Each connect command is gated on IsDisconnected and observes it, so the buttons
            // enable and disable as the link state changes.
            ConnectUsbCommand = new AsyncCommand(OnConnectUsb, () => ApplicationService.ConnectionDetails.IsDisconnected, this)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);
            ConnectSerialCommand = new AsyncCommand(OnConnectSerial, () => ApplicationService.ConnectionDetails.IsDisconnected, this)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);
            ConnectDetectCommand = new AsyncCommand(OnConnectDetect, () => ApplicationService.ConnectionDetails.IsDisconnected, this)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);
            ConnectSelectCommand = new AsyncCommand(OnConnectSelect, () => ApplicationService.ConnectionDetails.IsDisconnected, this)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsDisconnected);
            // Takes the raw SelectionChangedEventArgs so the handler can read the combo box's
            // SelectedIndex from args.Source.
            ManufacturingSelectionChangedCommand = new DelegateCommand<SelectionChangedEventArgs>(OnManufacturingSelectionChanged);
            // Uses the opposite flag, IsConnected, so disconnect is enabled only while a link
            // exists.
            DisconnectCommand = new AsyncCommand(OnDisconnect, () => ApplicationService.ConnectionDetails.IsConnected, this)
                .ObservesProperty(() => ApplicationService.ConnectionDetails.IsConnected);
            TimeoutChangedCommand = new DelegateCommand(OnTimeoutChanged);
            ShowAttributesCommand = new DelegateCommand(OnShowAttributes);
            ExportInfoCommand = new AsyncCommand(OnExportInfo);
            RestoreFactoryCommand = new DelegateCommand(OnRestoreFactory);
            SaveDiagnosticCommand = new AsyncCommand(OnSaveDiagnostic);
            WriteMeterTagCommand = new DelegateCommand<EventArgs>(OnWriteMeterTag);

            // Standard serial rates plus 76800 and 460800; the list is not tied to any enum.
            BaudRate = new ObservableCollection<int>
            {
                9600,
                19200,
                38400,
                57600,
                76800,
                115200,
                460800
            };

            // Mode values go straight into the collection, so adding a member to the enum adds it
            // to the list.
            Modes = new ObservableCollection<Mode>(Enum.GetValues(typeof(Mode)).Cast<Mode>());
            ManufacturingSteps = new ObservableCollection<ManufacturingSteps>(Enum.GetValues(typeof(ManufacturingSteps)).Cast<ManufacturingSteps>());
            // The returned task is not awaited, so the constructor returns before the details
            // finish loading.
            ApplicationService.LoadDetailsAsync(); // Initial load
        }

        /// <summary>
        /// Stops with a message when the chosen path ends in .enc; any other path is handed to the
        /// base behaviour. The string comparison is case-sensitive, so only the lower-case ending
        /// is caught.
        /// </summary>
        protected override void OnOpenFile()
        {
            if (Details.FilePath.EndsWith(".enc"))
            {
                WindowService.ShowMessage("Error", "The file cannot be opened, it is encrypted.");
                return;
            }
            base.OnOpenFile();
        }
        /// <summary>
        /// Creates the communication object on the first navigation when none exists, before the
        /// base navigation logic runs; later navigations reuse the same object.
        /// </summary>
        protected override async Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            if (communicationService.Communication == null)
            {
                communicationService.Communication = await ApplicationService.GetInstance();
            }

            await base.OnNavigated(context, token);
        }

        /// <summary>
        /// Opens the attributes window by its registered view model name string.
        /// </summary>
        private void OnShowAttributes()
        {
            WindowService.Show("AttributesItemsWindowViewModel");
        }
        /// <summary>
        /// Logs the method name through clsConfig.OutputFunction and then awaits the disconnect,
        /// passing default as its argument.
        /// </summary>
        private async Task OnDisconnect()
        {
            clsConfig.OutputFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            await communicationService.Disconnect(default);
        }

        /// <summary>
        /// Returns the service task directly, so any exception surfaces to the command rather than
        /// here. Unlike the other connect handlers, it sets no busy state and records no device
        /// event.
        /// </summary>
        private Task OnConnectSelect()
        {
            return communicationService.ConnectSelect(default);
        }

        /// <summary>
        /// Connects using automatic device detection. The order is: mark the log start, show busy,
        /// connect, clear busy, export the CONNECT device event. Exceptions are logged and not
        /// rethrown, so the command's task completes normally.
        /// </summary>
        private async Task OnConnectDetect()
        {
            string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                // The position saved here is read back as clsGlobals.DeviceEventStartLogLocation
                // when the event is exported, paired with the log's length at that moment. The
                // event therefore covers only what was logged during this connect.
                DeviceEvents.UpdateLogStartLocation(callingFunction, DeviceOperation.CONNECT);
                UiServices.SetBusyState();
                await communicationService.ConnectDetect(default);
                UiServices.ClearBusyState();
                // Exports the event with the global device type and serial number and the log span
                // from the saved start to the current length.
                DeviceEvents.ExportDeviceEvent(callingFunction, DeviceOperation.CONNECT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                string message = "Error Connecting via Automatic Device Detection";
                LogFile.LogError(callingFunction, message, ex);
            }
        }

        /// <summary>
        /// Asks for a folder, then builds and exports a single-table PDF meter tag on a worker
        /// task. If the dialog is not confirmed with OK, a completed task is returned and nothing
        /// is written.
        /// </summary>
        private Task OnExportInfo()
        {

            // The folder dialog starts in the process's current directory.
            var result = WindowService.SelectFolderDialog("PDF Export", Directory.GetCurrentDirectory());
            // Holds the pipe size label; it is filled only when the selected pipe size index lies
            // inside the list.
            string localsize = "";

            if (result.Result == ButtonResult.OK)
            {
                // The chosen folder comes back under the literal key "Constants.FilePath" in the
                // dialog parameters.
                string path = result.Parameters.GetValue<string>("Constants.FilePath");

                // Runs through Task.Factory.StartNew. The returned task completes once the PDF is
                // exported or the error logged; the try inside catches every exception, so the
                // task does not fault.
                return Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The title joins device type and serial number. For example, type X and
                        // serial 123 give "MeterTag - X - 123". The third argument is the name of
                        // the current Windows account.
                        var devicetypestring = clsGlobals.DeviceType.ToString();
                        var serialstring = ApplicationService.DeviceDetails.SerialNumber.ToDisplayValue();
                        var document = new DranoviaTableDocument
                        (
                            $"MeterTag - {devicetypestring} - {serialstring}",
                                                            devicetypestring,
                            WindowsIdentity.GetCurrent().Name
                        );

                        // An index outside the pipe size list (none loaded, or a meter without pipe
                        // sizes) stops the export with a message and writes no file.
                        if (ApplicationService.PipeConfigDetails.PipeSize.SelectedIndex >= 0 && ApplicationService.PipeConfigDetails.PipeSize.SelectedIndex < ApplicationService.PipeConfigDetails.PipeSize.Values.Count)
                        { localsize = ApplicationService.PipeConfigDetails.PipeSize.Values[ApplicationService.PipeConfigDetails.PipeSize.SelectedIndex].ItemLabel.ToDisplayValue(); }
                        else
                        {
                            MessageBox.Show("Something went wrong, please try again", "Printing Tag", MessageBoxButton.OK);
                            return;
                        }  //this means some kind of failure

                        // Relative path to the logo image placed on the tag.
                        document.ImagePath = "Resources\\dranovia-logo-2-black.png";
                        // Both column arrays hold twelve entries in matching order, so a new row
                        // needs a label and a value at the same position. Pipe Data joins the size
                        // label, " in. " and the schedule label; for example, size 4 and schedule
                        // 40 give "4 in. 40". Scaled Pulse Output joins the pulse scale label and
                        // the volume unit with a space.
                        document.ComposeDocument
                        (
                            new TableDetails
                            (
                                new ColumnDetails
                                {
                                    Name = "Attribute",
                                    Elements = new[]
                                    {
                                        "Meter Tag: ",
                                        "Meter No: ",
                                        "S/N: ",
                                        "Gage Length(in): ",
                                        "Pipe Data: ",
                                        "Analog Output Type: ",
                                        "Max Analog Output: ",
                                        "Max Frequency(Hz): ",
                                        "Meter Factor(PPG): ",
                                        "Scaled Pulse Output: ",
                                        "Configured by:",
                                        "Configured date:"
                                     }
                                },
                                new ColumnDetails
                                {
                                    Name = "Value",
                                    Elements = new[]
                                    {
                                        ApplicationService.DeviceDetails.MeterTag.ToDisplayValue(),
                                        ApplicationService.DeviceDetails.ModelNumber.ToDisplayValue(),
                                        ApplicationService.DeviceDetails.SerialNumber.ToDisplayValue(),
                                        ApplicationService.PipeConfigDetails.GaugeLength.ToDisplayValue(),
                                        localsize + " in. " + ApplicationService.PipeConfigDetails.PipeSchedule.Values[ApplicationService.PipeConfigDetails.PipeSchedule.SelectedIndex].ItemLabel.ToString(),
                                        ApplicationService.AuxIODetails.AnalogOutRange.Values[ApplicationService.AuxIODetails.AnalogOutRange.SelectedIndex].ItemLabel.ToDisplayValue(),
                                        $"{ApplicationService.AuxIODetails.AOUTMax1} {ApplicationService.AuxIODetails.FlowRateUnits.Values[ApplicationService.AuxIODetails.FlowRateUnits.SelectedIndex].ItemLabel.ToDisplayValue()}",
                                        ApplicationService.AuxIODetails.MaxFreqOut.ToString(),
                                        ApplicationService.AuxIODetails.MeterFactorPPG.ToString(),
                                        (ApplicationService.AuxIODetails.ScalePulse1Config.Values[ApplicationService.AuxIODetails.ScalePulse1Config.SelectedIndex].ItemLabel.ToDisplayValue()) + " " + (ApplicationService.AuxIODetails.VolumeUnits.Values[ApplicationService.AuxIODetails.VolumeUnits.SelectedIndex].ItemLabel.ToDisplayValue()),
                                        ApplicationService.PipeConfigDetails.ConfigTechName,
                                        ApplicationService.DeviceDetails.FieldConfigDate
                                     }
                                }
                            ), 12
                        );
                        // Hands the chosen folder path to the document's export.
                        document.Export(path);
                    }
                    catch (Exception e)
                    {
                        // Logs the message and exception with the same final true flag that
                        // OnRestoreFactory passes; nothing is rethrown.
                        LogFile.LogError(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e, true);
                    }
                });
            }

            // Reached when the folder dialog is not confirmed; no export happens.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies the read and write timeouts from the connection details, which are given in
        /// seconds, to the open serial port in milliseconds; for example, 2 seconds becomes 2000.
        /// Nothing happens when there is no communication object or it has no serial port.
        /// </summary>
        private void OnTimeoutChanged()
        {
            if (communicationService.Communication?.SerialPort != null)
            {
                // The cast to int drops any fraction of a millisecond.
                communicationService.Communication.SerialPort.ReadTimeout = (int)TimeSpan.FromSeconds(ApplicationService.ConnectionDetails.ReadTimeout).TotalMilliseconds;
                communicationService.Communication.SerialPort.WriteTimeout = (int)TimeSpan.FromSeconds(ApplicationService.ConnectionDetails.WriteTimeout).TotalMilliseconds;
            }
        }
        /// <summary>
        /// Handles a change of the manufacturing step combo box. It compares the chosen step with
        /// the step last recorded as complete, and then either writes the new step to the device or
        /// restores the combo from the device's value.
        /// </summary>
        private void OnManufacturingSelectionChanged(SelectionChangedEventArgs args)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Reads the new position from the combo box that raised the event.
            int SelectedIndex = (args.Source as ComboBox).SelectedIndex;

            //----------------------------------------------------------------
            //----------------------------------------------------------------
            try
            {
                //----------------------------------------------------------------
                //  -- this changes the index from text to number, so that we can compare number to number
                //----------------------------------------------------------------
                if (!clsGlobals.ManufacturingStepIgnoreIndexChanges)
                {
                    // While clsGlobals.ManufacturingStepIgnoreIndexChanges is set, a nested call
                    // to this handler does nothing. The refreshes below change the combo and can
                    // raise this handler again, and the flag keeps those nested calls from being
                    // treated as operator choices. The current value is the step held in
                    // ManufacturingStep.DeviceManufacturingStepComplete.
                    int thisManufacturingStepIndex = (int)ManufacturingStep.DeviceManufacturingStepComplete;
                    // Stays -1 only when the index cannot be converted, and that path reverts
                    // without using it.
                    int newManufacturingStepIndex = -1;
                    bool DoSetComboboxToNewValue = false;
                    bool DoRevertComboboxToOldValue = false;
                    //----------------------------------------------------------------
                    clsGlobals.SetManufacturingStepIgnoreIndexChanges(true);
                    {
                        // Maps the combo position to the device's step value as a string; when
                        // that mapping fails, the combo is reverted.
                        if (ManufacturingStep.GetDeviceMfgStepComplString_FromIndex(MethodName, SelectedIndex, ApplicationService.ManufacturingDetails, out string newManufacturingStepComplString))
                        {
                            // Parsed so that steps are compared as numbers rather than as text.
                            newManufacturingStepIndex = int.Parse(newManufacturingStepComplString);

                            // Four outcomes: a lower step asks to confirm a revert, more than ten
                            // steps ahead asks to confirm the skip, the same step reverts the
                            // combo, and one to ten steps ahead is accepted without asking. For
                            // example, with current step 20, a new step of 30 is accepted silently
                            // and 31 asks first.
                            if (newManufacturingStepIndex < thisManufacturingStepIndex) //trying to go backwards
                            {
                                //prompt operator to confirm, yes or no
                                if (userMessageService.PromptOperatorToConfirmRevertOfManufacturingStepComplete_YesNo(MethodName, ManufacturingStep.GetDescriptionForLastStepValue(MethodName, thisManufacturingStepIndex.ToString()), ManufacturingStep.GetDescriptionForLastStepValue(MethodName, newManufacturingStepIndex.ToString())).Result == ButtonResult.Yes)
                                {
                                    DoSetComboboxToNewValue = true; //operator said YES, so accept new value
                                }
                                else
                                {
                                    LogFile.LogErrorNoException(MethodName, "Skip it, revert combobox");
                                    DoRevertComboboxToOldValue = true; //operator said NO, so revert back to old value
                                }
                            }
                            else if (newManufacturingStepIndex > thisManufacturingStepIndex + 10) //skipping over too many steps
                            {
                                //prompt operator to confirm, yes or no
                                if (userMessageService.PromptOperatorToConfirmSkippingManufacturingSteps_YesNo(MethodName, ManufacturingStep.GetDescriptionForLastStepValue(MethodName, thisManufacturingStepIndex.ToString()), ManufacturingStep.GetDescriptionForLastStepValue(MethodName, newManufacturingStepIndex.ToString())).Result == ButtonResult.Yes)
                                {
                                    LogFile.LogErrorNoException(MethodName, "*** DO IT: " + newManufacturingStepComplString);
                                    DoSetComboboxToNewValue = true; //operator said YES, so accept new value
                                }
                                else
                                {
                                    LogFile.LogErrorNoException(MethodName, "Skip it, revert combobox");
                                    DoRevertComboboxToOldValue = true; //operator said NO, so revert back to old value
                                }
                            }
                            else if (newManufacturingStepIndex == thisManufacturingStepIndex)
                            {
                                // Picking the current step again writes nothing; the refresh only
                                // re-reads the device value.
                                LogFile.LogErrorNoException(MethodName, "Ignore it, revert combobox");
                                DoRevertComboboxToOldValue = true; //they did not change the combobox
                            }
                            else
                            {
                                //if forward to next step, then just do it, no confirm or message
                                LogFile.LogErrorNoException(MethodName, "*** DO IT: " + newManufacturingStepComplString);
                                DoSetComboboxToNewValue = true; //going to next step, or more than one, but not too many
                            }
                        }
                        else
                        {
                            //ignore it, revert combobox back to old value, because it did not convert in GetDeviceMfgStepComplString_FromIndex as expected
                            LogFile.LogErrorNoException(MethodName, "Ignore it, revert combobox");
                            DoRevertComboboxToOldValue = true; //did not convert to string as expected above
                        }

                        // Accepting writes the step first and then refreshes from the device;
                        // reverting only refreshes. Every branch above sets exactly one of the two
                        // flags, so one of these two paths always runs.
                        if (DoSetComboboxToNewValue) //successful at confirm, it means to go to the next step
                        {
                            //set mfgLastCompletedStep 'value' to match what combobox update does, since the send of combobox change to the device will not be the same
                            ForceUpdateOfLastManufacturingStepComplete(MethodName, newManufacturingStepComplString);
                            ForceRefreshOfMfgStep(); //because the combo might have changed in response to the ForceUpdate
                        }
                        else if (DoRevertComboboxToOldValue)
                        {
                            ForceRefreshOfMfgStep();
                        }
                    }
                    // The flag is cleared here and not inside the refresh, because
                    // ForceRefreshOfMfgStep puts back the value it found on entry, which is true
                    // at this point.
                    clsGlobals.SetManufacturingStepIgnoreIndexChanges(false);
                }
                //----------------------------------------------------------------
                //----------------------------------------------------------------
            }
            catch (Exception ex)
            {
                string message = "Unable to update mfgLastCompletedStep based on update of SelectedIndex of ComboBox";
                LogFile.LogError(MethodName, message, ex);
            }
            //----------------------------------------------------------------
            //----------------------------------------------------------------
        }

        /// <summary>
        /// Reads mfgLastCompletedStep from the device and pushes it into ManufacturingDetails,
        /// which updates the step the combo shows. A failed read passes an empty string instead.
        /// The ignore flag is set during the update so the resulting combo change is not handled as
        /// an operator choice.
        /// </summary>
        private void ForceRefreshOfMfgStep()
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Saves the caller's flag state so finally can put it back. When this is called from
            // the combo handler the flag is already true, so it stays true.
            bool ReturnValue = clsGlobals.ManufacturingStepIgnoreIndexChanges;
            //----------------------------------------------------------------
            try
            {
                string ManufacturingStepCompleteFromDevice = "";
                // Only the bool result decides whether the device value is used; the message
                // status is not checked.
                if (dataService.ReadAttribute("mfgLastCompletedStep", out clsDataContainer outValue, out ProtocolMsgType outMsgStatus))
                {
                    ManufacturingStepCompleteFromDevice = outValue.PrintString();
                }
                else
                {
                    ManufacturingStepCompleteFromDevice = "";
                }

                // Raised before the update so the combo change it causes is ignored by
                // OnManufacturingSelectionChanged.
                clsGlobals.SetManufacturingStepIgnoreIndexChanges(true);
                ManufacturingStep.SetDeviceManufacturingStepComplete_FromStringInt(MethodName, ManufacturingStepCompleteFromDevice, ApplicationService.ManufacturingDetails);
                int thisManufacturingStepIndex = (int)ApplicationService.ManufacturingDetails.CompleteStep;
            }
            catch (Exception ex)
            {
                string message = "Unable to update mfgLastCompletedStep based on value from Device";
                LogFile.LogError(MethodName, message, ex);
            }
            finally
            {
                // Puts back the entry value only when it differs, which also covers an exception
                // thrown after the flag was raised.
                if (ReturnValue != clsGlobals.ManufacturingStepIgnoreIndexChanges)
                {
                    clsGlobals.SetManufacturingStepIgnoreIndexChanges(ReturnValue);
                }
            }
        }
        /// <summary>
        /// Writes mfgLastCompletedStep to the device. It only does so for MVP_UFM devices that are
        /// connected, and only when the value is a valid integer. Every other case logs a warning
        /// and writes nothing.
        /// </summary>
        private void ForceUpdateOfLastManufacturingStepComplete(string callingFunction, string newStepComplete)
        {
            //----------------------------------------------------------------
            //----------------------------------------------------------------
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            //----------------------------------------------------------------
            //----------------------------------------------------------------
            DeviceEvents.UpdateLogStartLocation(MethodName, DeviceOperation.LAST_STEP_COMPLETE);
            // The log start is marked before this try and the event is exported after the catch,
            // so a LAST_STEP_COMPLETE event is exported whether the write succeeds, is skipped, or
            // throws.
            try
            {
                //----------------------------------------------------------------
                if (clsGlobals.DeviceType == DeviceType.MVP_UFM)
                {
                    if (communicationService.Communication.IsConnected) //device is connected
                    {
                        string attributeToBeWritten = "mfgLastCompletedStep";
                        string valueToBeWritten = newStepComplete;
                        // Starts as ERROR only so the out argument has a value; the status written
                        // back is not read.
                        ProtocolMsgType msgStatus = ProtocolMsgType.ERROR;
                        DataField dataField = new DataField(attributeToBeWritten);

                        // The value is validated before the write, so a non-integer step never
                        // reaches the device.
                        if (clsConfig.IsValidInteger(newStepComplete))
                        {
                            // A refused write is only logged as a warning. The combo handler
                            // refreshes from the device right after this call, so the combo then
                            // shows whatever the device still holds.
                            if (!dataService.WriteAttribute(dataField, valueToBeWritten, false, out msgStatus))
                            {
                                LogFile.LogWarning(MethodName, $"Unable to Set Attribute '{attributeToBeWritten}' at this time...");
                            }
                        }
                        else
                        {
                            LogFile.LogWarning(MethodName, $"Unable to Set Attribute '{attributeToBeWritten}', '{newStepComplete}' is Not a Valid Integer");
                        }
                    }
                    else
                    {
                        LogFile.LogWarning(MethodName, $"Device is Not Connected");
                    }
                }
                else
                {
                    LogFile.LogWarning(MethodName, $"Device is not {DeviceType.MVP_UFM.ToString()}");
                }
                //----------------------------------------------------------------
            }
            catch (Exception ex)
            {
                string message = "Unable to update mfgLastCompletedStep in Device based on Operator Selection";
                // Passes exitApplication: false, so the error is logged and the method goes on to
                // export the device event.
                LogFile.LogError(MethodName, message, ex, exitApplication: false);
            }

            DeviceEvents.ExportDeviceEvent(MethodName, DeviceOperation.LAST_STEP_COMPLETE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
        }

        /// <summary>
        /// Same sequence as OnConnectDetect (mark the log start, busy, connect, clear busy, export
        /// the CONNECT event), using the serial port connect.
        /// </summary>
        private async Task OnConnectSerial()
        {
            string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                DeviceEvents.UpdateLogStartLocation(callingFunction, DeviceOperation.CONNECT);
                UiServices.SetBusyState();
                await communicationService.ConnectSerial(default);
                UiServices.ClearBusyState();
                DeviceEvents.ExportDeviceEvent(callingFunction, DeviceOperation.CONNECT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                string message = "Error Connecting via Serial Port";
                LogFile.LogError(callingFunction, message, ex);
            }
        }

        /// <summary>
        /// Same sequence as OnConnectDetect, using the USB connect; a failure is logged with a
        /// USB-specific message.
        /// </summary>
        private async Task OnConnectUsb()
        {
            string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                DeviceEvents.UpdateLogStartLocation(callingFunction, DeviceOperation.CONNECT);
                UiServices.SetBusyState();
                await communicationService.ConnectUsb(default);
                UiServices.ClearBusyState();
                DeviceEvents.ExportDeviceEvent(callingFunction, DeviceOperation.CONNECT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                string message = "Error Connecting via USB";
                LogFile.LogError(callingFunction, message, ex);
            }
        }
        /// <summary>
        /// Saves the application details whenever a bound selection changes; the command awaits the
        /// returned save task.
        /// </summary>
        private Task OnSelectionChanged()
        {
            return ApplicationService.SaveDetailsAsync();
        }

        /// <summary>
        /// After a yes/no confirmation, writes "1" to restoreFactoryDefaults on the device. When
        /// WriteAttribute returns false, the operator is told they must be logged in; an exception
        /// is logged with the true flag.
        /// </summary>
        private void OnRestoreFactory()
        {
            string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (MessageBox.Show("Are you sure?", "Confirm Restore", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    var dataField = new DataField("restoreFactoryDefaults");

                    if (!dataService.WriteAttribute(dataField, "1", true, out ProtocolMsgType msgStatus))
                    {
                        LogFile.LogWarning("Unable to send Command to device", "Restore Command");
                        MessageBox.Show("You must be logged in to do that.", "Confirm Restore", MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    string message = "Restore Command";
                    LogFile.LogError(callingFunction, message, ex, true);
                }
            }
        }

        /// <summary>
        /// Asks for a folder and, if confirmed, runs the attribute export on a worker task. The
        /// export sits between two application state notifications and is recorded as an EXPORT
        /// device event. When the dialog is not confirmed, a completed task is returned.
        /// </summary>
        private Task OnSaveDiagnostic()
        {
            string function = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string path = "";

            var result = WindowService.SelectFolderDialog("Diagnostic File Export", Directory.GetCurrentDirectory());

            if (result.Result == ButtonResult.OK)
            {
                path = result.Parameters.GetValue<string>("Constants.FilePath");

                return Task.Factory.StartNew(() =>
                {
                    try
                    {
                        DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.EXPORT);

                        /*
                         * User interaction occurs during export (file collision checking and asking for response),
                         * thus we need to stop logging.
                         */
                        applicationNotifier.Notify(
                            communicationService.Communication.IsConnected
                                ? ApplicationStates.CONNECTED
                                : ApplicationStates.DISCONNECTED);
                        // ExportAttributesWrapper catches its own errors, so the device event and
                        // the second notification still run after a failed export.
                        ExportAttributesWrapper(path);
                        DeviceEvents.ExportDeviceEvent(function, DeviceOperation.EXPORT, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                        // Sends the connected or disconnected state again, re-read after the
                        // export has finished.
                        applicationNotifier.Notify(
                            communicationService.Communication.IsConnected
                                ? ApplicationStates.CONNECTED
                                : ApplicationStates.DISCONNECTED);
                    }
                    catch (Exception ex)
                    {
                        string message = "Error Exporting Attributes";
                        LogFile.LogError(function, message, ex);
                    }
                });
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses DataLoggingDetails.IsActive as a busy marker. When logging is already active the
        /// export is skipped with no message; otherwise the flag is raised for the duration. The
        /// filename prompt setting is switched off during the export and both values are put back
        /// in finally.
        /// </summary>
        private void ExportAttributesWrapper(string path = "")
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                // An active logging session means nothing is exported from here.
                if (!ApplicationService.DataLoggingDetails.IsActive)
                {
                    ApplicationService.DataLoggingDetails.IsActive = true;

                    // Saved so the operator's prompt setting is put back after the export.
                    bool promptForExportFilename = ApplicationService.DataLoggingDetails.PromptForExportFilename;
                    ApplicationService.DataLoggingDetails.PromptForExportFilename = false;

                    try
                    {
                        //----------------------------------------------------------------
                        //----------------------------------------------------------------
                        string filenameAndPathForCsv = ApplicationService.GetOutputFilename(FileTypeEnum.EXPORT_FILE, path);
                        bool appendFile = false; //app level, append file: no
                        bool restartLog = false;
                        // Reads the attributes from the device and writes them to the CSV path as
                        // an EXPORT_FILE, without appending and without restarting the log.
                        recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(filenameAndPathForCsv, appendFile, restartLog, FileTypeEnum.EXPORT_FILE, false);
                        //----------------------------------------------------------------
                        //----------------------------------------------------------------
                    }
                    finally
                    {
                        // Put back even when the export throws, so later exports still run.
                        ApplicationService.DataLoggingDetails.IsActive = false;
                        ApplicationService.DataLoggingDetails.PromptForExportFilename = promptForExportFilename;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Error Exporting Attributes";
                LogFile.LogError(MethodName, message, ex);
            }
        }

        /// <summary>
        /// Acts only on a Return key press; other events and keys are ignored. On confirmation, the
        /// bound MeterTag is written to the device's AttachedTag. When the operator declines,
        /// MeterTag is reloaded from the device so the displayed tag matches the stored one.
        /// </summary>
        private void OnWriteMeterTag(EventArgs args)
        {
            if (args is KeyEventArgs e && e.Key == Key.Return)
            {
                string message =
                    $"Are you sure you want to change the Meter Tag to:\n\n{ApplicationService.DeviceDetails.MeterTag}";

                IDialogResult result =
                    userMessageService.ShowAndLogMessage(message, "Update Meter Tag", true);

                if (result.Result == ButtonResult.Yes)
                {
                    var dataField = new DataField("AttachedTag");
                    if (!dataService.WriteAttribute(dataField, ApplicationService.DeviceDetails.MeterTag, true,
                        out ProtocolMsgType msgStatus))
                    {
                        LogFile.LogWarning("Unable to send Command to device", "Meter Tag");
                        MessageBox.Show("You must be logged in to do that.", "Meter Tag", MessageBoxButton.OK);
                        // After a refused write, the bound tag keeps the typed value; it is not
                        // reloaded from the device.
                        return;
                    }
                }
                else
                {
                    // A failed read leaves the typed value in MeterTag unchanged.
                    if (dataService.ReadAttribute("AttachedTag", out clsDataContainer outValue, out ProtocolMsgType outMsgStatus))
                    {
                        ApplicationService.DeviceDetails.MeterTag = outValue.PrintString();
                    }
                }
            }
        }
    }
}
