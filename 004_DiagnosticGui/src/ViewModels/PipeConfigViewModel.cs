/*
 * Backs the pipe configuration page. It writes the chosen pipe settings and the current date to
 * the device, then reads back values derived from them. It also fills the material, schedule and
 * size lists as a chain, where each handler rebuilds the next list from the current selection.
 * Elbow correction attributes go from the device to an export file and back, and a reload pushes a
 * reload file to the device. All handlers but the reload run via Task.Factory.StartNew and switch
 * to the UI dispatcher only to change lists. They share ApplicationService.PipeConfigDetails, and
 * the transfer controller runs from navigation to the page until the page is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Regions;
using System.Reflection;
using DiagnosticGui.Service.Abstract;
using System.Windows.Input;
using Prism.Commands;
using System.Windows;
using DiagnosticGui.ViewModels.Menu;
using Diagnostic.Common;
using Diagnostic.Common.ViewModels;
using Diagnostic.Common.Command;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Events;
using Diagnostic.Common.Data;
using Diagnostic.Common.Controller.Abstract;
using DiagnosticGui.Constants;
using Diagnostic.Common.Observer.Abstract;

namespace DiagnosticGui.ViewModels
{
    public class PipeConfigViewModel : NavigationViewModelBase
    {
        private readonly IResourceUtil resourceUtil;
        private readonly ICommunicationService communicationService;
        private readonly ITransferController<PipeConfigViewModel> transferController;
        private readonly IRecordOperationsService recordOperationsService;

        /// <summary>
        /// Two notifiers of application state. This one is the application service itself, cast in
        /// the constructor, and elbow load and save use it. applicationNotifier is injected
        /// separately and only the reload uses it. Each receives CONNECTED or DISCONNECTED, taken
        /// from the current link state, before and after a device operation.
        /// </summary>
        private readonly IObserverNotifier<ApplicationStates> observerNotifier;
        private readonly IObserverNotifier<ApplicationStates> applicationNotifier;
        public IApplicationService ApplicationService { get; }

        private readonly IDataService dataService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IUserMessageService userMessageService;

        public ICommand SaveValuesCommand { get; }
        public ICommand LoadValuesCommand { get; }
        public ICommand WriteValuesCommand { get; }
        public ICommand MaxStackChangedCommand { get; }
        public ICommand MaterialUpdatedCommand { get; }
        public ICommand ScheduleUpdatedCommand { get; }
        public ICommand PipeTypeUpdatedCommand { get; }
        public ICommand ReloadCommand { get; }
        public ICommand CheckTechNameCommand { get; }

        public PipeConfigViewModel(
            IResourceUtil resourceUtil,
            IApplicationService applicationService,
            IDataService dataService,
            IAccessLevelService accessLevelService,
            ICommunicationService communicationService,
            ITransferController<PipeConfigViewModel> transferController,
            IRecordOperationsService recordOperationsService,
            IUserMessageService userMessageService,
            IObserverNotifier<ApplicationStates> applicationNotifier) : base()
        {
            ApplicationService = applicationService;
            SaveValuesCommand = new AsyncCommand(OnSaveValues);
            // Load is disabled while PipeConfigDetails.PipeReadingPending is true;
            // ObservesProperty ties the can-execute check to that property so the button state
            // follows it as it changes.
            LoadValuesCommand = new AsyncCommand(OnLoadValues,
                () => !ApplicationService.PipeConfigDetails.PipeReadingPending,
                null)
                .ObservesProperty(() => ApplicationService.PipeConfigDetails.PipeReadingPending);
            WriteValuesCommand = new AsyncCommand(OnWriteValues);
            MaxStackChangedCommand = new AsyncCommand(OnMaxStackChanged);
            MaterialUpdatedCommand = new AsyncCommand(onMatUpdateValue);
            ScheduleUpdatedCommand = new AsyncCommand(onSchedUpdateValue);
            PipeTypeUpdatedCommand = new AsyncCommand(onPipeTypeUpdateValue);
            ReloadCommand = new AsyncCommand(OnReload);
            CheckTechNameCommand = new AsyncCommand(OnTechNameCheck);

            this.resourceUtil = resourceUtil;
            this.communicationService = communicationService;
            this.transferController = transferController;
            this.recordOperationsService = recordOperationsService;
            this.dataService = dataService;
            this.accessLevelService = accessLevelService;
            this.userMessageService = userMessageService;
            this.applicationNotifier = applicationNotifier;
            // The application service must also implement IObserverNotifier<ApplicationStates>;
            // otherwise this cast throws InvalidCastException and the view model cannot be built.
            observerNotifier = (IObserverNotifier<ApplicationStates>)applicationService;
        }

        /// <summary>
        /// Starts the transfer controller without awaiting it, so navigation completes without
        /// waiting for the transfer.
        /// </summary>
        protected override Task OnNavigated(NavigationContext context, System.Threading.CancellationToken token)
        {
            _ = transferController.Begin();
            return base.OnNavigated(context, token);
        }

        /// <summary>
        /// Asks the transfer controller to cancel the transfer begun in OnNavigated when the page
        /// is left, before the base class handles leaving.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            transferController.Cancel();
            base.OnNavigatedFrom(navigationContext);
        }

        // load button call the ElbowCorrectionLoadAttributes
        private Task OnLoadValues()
        {
            // Captured outside the task lambda so the log entries and the device event carry this
            // method's name rather than the lambda's.
            var function = MethodBase.GetCurrentMethod().Name;

            return Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Records where this operation's log output begins. ExportDeviceEvent at the
                    // end passes that start location and the log's current length, so the exported
                    // event spans the log written in between, whether or not the load ran, unless
                    // an exception skips it.
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.ELBOW_LOAD);
                    observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    // Elbow correction depends on the device firmware version; when it is
                    // unsupported, reason carries the explanation and nothing is written.
                    if (resourceUtil.IsElbowCorrectionSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string reason))
                    {
                        // write all attributes from file to device, and wait for the type of write to report back.
                        var val = await recordOperationsService.WriteAllAttributesFromFileToDevice(FileTypeEnum.ELBOW_EXPORT_FILE);
                        // True when writing the elbow export file to the device reported success.
                        // Only then is the transfer controller started again, awaited this time,
                        // so the page's transfer runs against the newly loaded attributes.
                        if (val)
                        {
                            clsConfig.OutputFunction("ELBOW_LOAD_SUCCESS");
                            await transferController.Begin();
                        }
                        else
                        {
                            clsConfig.OutputFunction("ELBOW_LOAD_FAILED");
                        }
                    }
                    else
                    {
                        LogFile.LogWarning(function, "Elbow Correction Not Supported: " + reason);
                    }

                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.ELBOW_LOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                    observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                }
                catch (Exception e)
                {
                    // Failures are only logged; no message reaches the user, unlike the pipe
                    // write.
                    var error = "Loading Elbow Correction Attributes";
                    LogFile.LogError(function, error, e);
                }
            });
        }

        /// <summary>
        /// Reverse of OnLoadValues: reads the elbow attributes from the device into the export file
        /// that load later writes back, under the same firmware check and log bracketing.
        /// </summary>
        private Task OnSaveValues()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.ELBOW_SAVE);
                    if (resourceUtil.IsElbowCorrectionSupported(ApplicationService.DeviceDetails.FirmwareVersion, out string reason))
                    {
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                        // The file name comes from GetOutputFilename for ELBOW_EXPORT_FILE, the
                        // same file type that OnLoadValues passes to
                        // WriteAllAttributesFromFileToDevice.
                        recordOperationsService.ReadAttributesFromDeviceAndWriteToExportFile(ApplicationService.GetOutputFilename(FileTypeEnum.ELBOW_EXPORT_FILE), true, false, FileTypeEnum.ELBOW_EXPORT_FILE);
                        observerNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
                    }
                    else
                    {
                        LogFile.LogWarning("Elbow Correction Not Supported: " + reason);
                    }


                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.ELBOW_SAVE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                }
                catch (Exception e)
                {
                    var error = "Saving Elbow Activation Attributes";
                    LogFile.LogError(function, error, e);
                }
            });
        }

        /// <summary>
        /// Writes the page's pipe configuration to the device in a fixed order: configuration type,
        /// configurator name, the pipe fields of the chosen kind, then the update date. It then
        /// reads back four derived values for display and warns when no velocity table matched.
        /// </summary>
        private Task OnWriteValues()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {

                    // Two checks come before any write. An access level of zero or less shows an
                    // access error, and a configurator name of two characters or fewer shows an
                    // invalid-name message; either one returns before the device is written.
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.PIPECONFIG_WRITE);
                    // access level service
                    if (accessLevelService.CurrentAccess <= 0)
                    {
                        var title = "Insufficient Access level ";
                        var Operation = "Writing Pipe configuration";
                        userMessageService.ShowAccessLevelError(AccessLevelOperation.RELOAD, title, Operation, accessLevelService.CurrentAccess);
                        return;
                    }
                    // A null name throws here and is reported by the catch at the end.
                    if(ApplicationService.PipeConfigDetails.ConfigTechName.Length <= 2)
                    {
                        var title = "Invalid Configurator Name";
                        var Operation = "Writing Pipe configuration";
                        userMessageService.ShowAndLogMessage(title, Operation);
                        return;
                    }

                    // save pipe config values to the protocol with datafield
                    int indexVal = 0;
                    // Item Value, need in string form
                    string selValue;
                    // main field to read resource, then initialize with identifiers
                    DataField dataField;
                    ProtocolMsgType msgType;

                    // write to protocol ( device )
                    dataField = new DataField("pipeconfigtype");
                    indexVal = ApplicationService.PipeConfigDetails.PipeConfigurationType.SelectedIndex;
                    // With no configuration type selected, this throws before any write; the catch
                    // below logs and reports the error.
                    if (indexVal < 0) { throw new ArgumentOutOfRangeException(); }
                    // SelectedIndex picks the row in Values, and its ItemValue, not its label, is
                    // what the device receives, as text.
                    selValue = ApplicationService.PipeConfigDetails.PipeConfigurationType.Values[indexVal].ItemValue.ToString();
                    dataService.WriteAttribute(dataField, selValue, false, out msgType);

                    // get pipe config name
                    selValue = ApplicationService.PipeConfigDetails.ConfigTechName;
                    dataField = new DataField("FieldConfigTechName");
                    dataService.WriteAttribute(dataField, selValue, false, out msgType);

                    // IsStandardPipe picks which attribute set is written. A standard pipe sends
                    // material, schedule and nominal size chosen from lists, while a custom pipe
                    // sends a material group plus the CustomPipeID and CustomPipeOD values. This
                    // is why the material goes to a different attribute in each branch.
                    if (ApplicationService.PipeConfigDetails.IsStandardPipe)
                    {

                        // write get pipe material
                        indexVal = ApplicationService.PipeConfigDetails.PipeMaterial.SelectedIndex;
                        selValue = ApplicationService.PipeConfigDetails.PipeMaterial.Values[indexVal].ItemValue.ToString();
                        dataField = new DataField("pipestdmaterial");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);

                        // get pipe Schedule
                        indexVal = ApplicationService.PipeConfigDetails.PipeSchedule.SelectedIndex;
                        selValue = ApplicationService.PipeConfigDetails.PipeSchedule.Values[indexVal].ItemValue.ToString();
                        dataField = new DataField("PipestdSchedule");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);

                        // get pipe size
                        indexVal = ApplicationService.PipeConfigDetails.PipeSize.SelectedIndex;
                        selValue = ApplicationService.PipeConfigDetails.PipeSize.Values[indexVal].ItemValue.ToString();
                        dataField = new DataField("Pipestdnominalsize");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);

                    }
                    else
                    {
                        // get pipe material
                        indexVal = ApplicationService.PipeConfigDetails.PipeMaterial.SelectedIndex;
                        selValue = ApplicationService.PipeConfigDetails.PipeMaterial.Values[indexVal].ItemValue.ToString();
                        dataField = new DataField("PipeCustomMaterialGroup");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);

                        selValue = ApplicationService.PipeConfigDetails.CustomPipeID.ToString();
                        dataField = new DataField("PipeCustomID");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);

                        // custom pipe OD
                        selValue = ApplicationService.PipeConfigDetails.CustomPipeOD.ToString();
                        dataField = new DataField("PipeCustomOD");
                        dataService.WriteAttribute(dataField, selValue, false, out msgType);
                    }

                    // The date is written as three separate attributes from the local clock. The
                    // year is sent as its offset from 2000 when later than 2000, and month and day
                    // are sent as plain numbers without leading zeros, so a month of 3 is sent as
                    // "3".
                    int year = DateTime.Now.Year;
                    if (year > 2000)
                    {
                        year = year - 2000;
                    }
                    int month = DateTime.Now.Month;
                    int day = DateTime.Now.Day;
                    selValue = year.ToString();
                    dataField = new DataField("LastConfigUpdateYear");
                    dataService.WriteAttribute(dataField, selValue, false, out msgType);
                    selValue = month.ToString();
                    dataField = new DataField("LastConfigUpdateMonth");
                    dataService.WriteAttribute(dataField, selValue, false, out msgType);
                    selValue = day.ToString();
                    dataField = new DataField("LastConfigUpdateDay");
                    dataService.WriteAttribute(dataField, selValue, false, out msgType);

                    // Exported after the writes and before the read-back, so the read-back's log
                    // output falls outside this event's range.
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.PIPECONFIG_WRITE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                    // get the stuff we need to display
                    dataService.ReadAttribute("velocityTableNum", out var clsDataContainer, out var returnType);
                    // The four values here are read through the data service after the writes and
                    // stored as display strings; TableVelocityNum is also parsed just below to
                    // detect a failed match.
                    ApplicationService.PipeConfigDetails.TableVelocityNum = clsDataContainer.PrintString(true);

                    dataService.ReadAttribute("MinimumExposedStem", out clsDataContainer, out returnType);
                    ApplicationService.PipeConfigDetails.RemainingStem = clsDataContainer.PrintString(true);

                    dataService.ReadAttribute("GaugeLength", out clsDataContainer, out returnType);
                    ApplicationService.PipeConfigDetails.GaugeLength = clsDataContainer.PrintString(true);

                    dataService.ReadAttribute("MaxStackHeight", out clsDataContainer, out returnType);
                    ApplicationService.PipeConfigDetails.MaxStackH = clsDataContainer.PrintString(true);

                    // A velocity table number of 0 means the device found no configuration
                    // matching the chosen values. A value that cannot be parsed as a number
                    // throws, and the catch logs and reports it.
                    if (Int32.Parse(ApplicationService.PipeConfigDetails.TableVelocityNum) == 0)
                    {
                        // warn bad config by user
                        var message1 = "Could not locate a matching configuration from those choices.";
                        var caption = "Configuration Error";
                        // MessageBox.Show blocks this worker task until the user dismisses the
                        // box.
                        var result = System.Windows.MessageBox.Show(message1, caption, MessageBoxButton.OK);
                    }
                }
                catch (Exception e)
                {
                    // Unlike the other handlers here, a write failure is also shown to the user,
                    // with the exception message as its text.
                    var error = "Problem writing Pipe Config Attributes";
                    LogFile.LogError(function, error, e);
                    userMessageService.ShowAndLogMessage(e.Message, error);
                }
            });
        }

        private Task OnMaxStackChanged()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {

            });
        }


        /// <summary>
        /// Switches the page between standard and custom pipe after a configuration type change. It
        /// sets the IsStandardPipe and IsCustomPipe flags, refills the material list from the
        /// matching picklist and selects its entry at index 1. It then clears schedule and size,
        /// which the material and schedule handlers refill.
        /// </summary>
        private Task onPipeTypeUpdateValue()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var items = new List<LabelValueViewModel>();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    //if during first load from configuration, don't change anything
                    if (ApplicationService.PipeConfigDetails.IsFirstLoadfromDevice == true)
                    {
                        return;
                    }

                    // Index 1 is the custom type; any other non-negative index counts as standard,
                    // and a negative index (nothing selected) leaves everything unchanged.
                    int indexVal = ApplicationService.PipeConfigDetails.PipeConfigurationType.SelectedIndex;
                    if (indexVal < 0) return;
                    if (indexVal == 1)
                    {
                        //custom pipe selected

                        ApplicationService.PipeConfigDetails.IsStandardPipe = false;
                        ApplicationService.PipeConfigDetails.IsCustomPipe = true;
                        // List changes go through Dispatcher.Invoke, which runs them on the UI
                        // thread and blocks this task until they finish; the two flags are set
                        // directly on the worker thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // PipeCustomMaterialGroup matches the attribute the write sends for a
                            // custom pipe; the standard branch uses pipestdmaterial for the same
                            // reason.
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("PipeCustomMaterialGroup", ApplicationService.PipeConfigDetails.PipeMaterial, dataService.Database);
                            ApplicationService.PipeConfigDetails.PipeMaterial.SelectedIndex = 1;
                            //select the default material first
                            ApplicationService.PipeConfigDetails.PipeSchedule.Values.Clear();
                            ApplicationService.PipeConfigDetails.PipeSize.Values.Clear();
                        });
                    }
                    else
                    {
                        ApplicationService.PipeConfigDetails.IsStandardPipe = true;
                        ApplicationService.PipeConfigDetails.IsCustomPipe = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("pipestdmaterial", ApplicationService.PipeConfigDetails.PipeMaterial, dataService.Database);
                            ApplicationService.PipeConfigDetails.PipeMaterial.SelectedIndex = 1;
                            //select the default material first
                            ApplicationService.PipeConfigDetails.PipeSize.Values.Clear();
                            ApplicationService.PipeConfigDetails.PipeSchedule.Values.Clear();
                        });
                    }
                }
                catch (Exception e)
                {
                    var error = "Problem selecting Schedule";
                    LogFile.LogError(function, error, e);
                }
            });
        }


        /// <summary>
        /// Rebuilds the schedule list after a material change. The selected material's label, with
        /// its picklist enum part stripped, filters the shared PipeScheduleList picklist by
        /// description, and the schedule selection is then reset.
        /// </summary>
        private Task onMatUpdateValue()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var items = new List<LabelValueViewModel>();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    //if during first load from configuration, don't change anything
                    if (ApplicationService.PipeConfigDetails.IsFirstLoadfromDevice == true)
                    {
                        return;
                    }
                    // get the selected material index value
                    // get list of stuff

                    int indexVal = ApplicationService.PipeConfigDetails.PipeMaterial.SelectedIndex;
                    // The label, not the value, is used, because the filter below matches text
                    // inside the schedule descriptions.
                    string material = ApplicationService.PipeConfigDetails.PipeMaterial.Values[indexVal].ItemLabel.ToString();
                    var materialFiltered = dataService.stripEnumfromPickList(material);
                    
                    //load the pipe schedules from this material
                    string pipeScheduleString = "PipeScheduleList";
                    // The lookup key is the lower-case list name, as in the schedule handler.
                    PickList pipeScheduleList = dataService.Database.dbPickLists[pipeScheduleString.ToLower()];

                    for (var j = 0; j < pipeScheduleList.Values.Count(); j++)
                    {
                            // Contains is an ordinal, case-sensitive substring test. A schedule is
                            // kept when its description includes the stripped material text
                            // anywhere, so one schedule can match several materials named in its
                            // description.
                            if(pipeScheduleList.Descriptions[j].Contains(materialFiltered))
                            {

                                // Each entry is labelled "value: description" and then stripped
                                // the same way as the material label; ItemValue keeps the raw
                                // picklist value that the write sends.
                                string u = pipeScheduleList.Values[j] + ": " +
                                           pipeScheduleList.Descriptions[j];

                                LabelValueViewModel item = new LabelValueViewModel
                                {
                                    AttributeName = ApplicationService.PipeConfigDetails.PipeSchedule.AttributeName,
                                    ItemValue = pipeScheduleList.Values[j],
                                    ItemLabel = dataService.stripEnumfromPickList(u)
                                };
                                items.Add(item);
                            }

                    }

                    // Clear, InitValues and InitSelectedValue run as one block on the UI thread,
                    // and the selection is then re-initialised for the new entries.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ApplicationService.PipeConfigDetails.PipeSchedule.Values.Clear();
                        ApplicationService.PipeConfigDetails.PipeSchedule.InitValues(items);
                        ApplicationService.PipeConfigDetails.PipeSchedule.InitSelectedValue();
                    });

                }
                catch (Exception e)
                {
                    var error = "Problem updating Material";
                    LogFile.LogError(function, error, e);
                }
            });
        }

        /// <summary>
        /// Rebuilds the nominal size list from the selected schedule. The schedule's stripped label
        /// names a picklist of its own, and every entry of that list becomes a size item, with no
        /// filtering.
        /// </summary>
        private Task onSchedUpdateValue()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            var items = new List<LabelValueViewModel>();
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    //if during first load from configuration, don't change anything
                    if (ApplicationService.PipeConfigDetails.IsFirstLoadfromDevice == true)
                    {
                        return;
                    }
                    int indexVal = ApplicationService.PipeConfigDetails.PipeSchedule.SelectedIndex;
                    if (indexVal < 0) return;
                    string schedule = ApplicationService.PipeConfigDetails.PipeSchedule.Values[indexVal].ItemLabel.ToString();
                    // Key example: a stripped label "Sch 40" gives "Sch 40List", then "Sch40List"
                    // once spaces are removed, then "sch40list" for the lookup.
                    string sched = dataService.stripEnumfromPickList(schedule) + "List";
                    sched = sched.Replace(" ", "");
                    PickList nominalSizeList = dataService.Database.dbPickLists[sched.ToLower()];

                    for (var j = 0; j < nominalSizeList.Values.Count(); j++)
                    {

                        string u = nominalSizeList.Values[j] + ": " +
                                   nominalSizeList.Descriptions[j];

                        LabelValueViewModel item = new LabelValueViewModel
                        {
                            AttributeName = ApplicationService.PipeConfigDetails.PipeSize.AttributeName,
                            ItemValue = nominalSizeList.Values[j],
                            ItemLabel = dataService.stripEnumfromPickList(u)
                        };
                        items.Add(item);
                    }

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ApplicationService.PipeConfigDetails.PipeSize.Values.Clear();
                        ApplicationService.PipeConfigDetails.PipeSize.InitValues(items);
                        ApplicationService.PipeConfigDetails.PipeSize.InitSelectedValue();
                    });
                }
                catch (Exception e)
                {
                    var error = "Problem selecting Schedule";
                    LogFile.LogError(function, error, e);
                }
            });
        }

        /// <summary>
        /// Pushes the reload export file to the device after an access check. It awaits directly
        /// instead of going through Task.Factory.StartNew, so the access error and the work up to
        /// the first await run on the caller's thread.
        /// </summary>
        private async Task OnReload()
        {
            var function = MethodBase.GetCurrentMethod().Name;

            // Checked before the try and before the log start is recorded, so a denied reload
            // records no log start and exports no event.
            if (accessLevelService.CurrentAccess <= 0)
            {
                var title = "Insufficient Access level ";
                var Operation = "Loading Pipe configuration";
                userMessageService.ShowAccessLevelError(AccessLevelOperation.RELOAD, title, Operation, accessLevelService.CurrentAccess);
                return;
            }

            try
            { 
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.PIPECONFIG_LOAD);

                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);

                // write all attributes from file to device, and wait for the type of write to report back.
                if (await recordOperationsService.WriteAllAttributesFromFileToDevice(FileTypeEnum.EXPORT_FILE_RELOAD))
                {
                  // Only the outcome is passed to OutputFunction; unlike the elbow load, success
                  // does not restart the transfer controller.
                  clsConfig.OutputFunction("RELOAD_SUCCESS");  
                }
                else
                {
                  clsConfig.OutputFunction("RELOAD_FAILED");
                }

                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.PIPECONFIG_LOAD, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                applicationNotifier.Notify(communicationService.Communication.IsConnected ? ApplicationStates.CONNECTED : ApplicationStates.DISCONNECTED);
            }
            catch (Exception e)
            {
                // As with the elbow load and save, failures are only logged.
                var error = "Error Executing Manual File Reload";
                LogFile.LogError(function, error, e);
            }
        }

        /// <summary>
        /// Trims the configurator name by one trailing character when it is longer than 15, and
        /// writes the name back in every case. Example: a 16-character name becomes 15, while a
        /// 17-character name becomes 16, since one call removes a single character.
        /// </summary>
        private Task OnTechNameCheck()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // A null name throws on Length below and is only logged.
                    string configName = ApplicationService.PipeConfigDetails.ConfigTechName;
                    string configNameNew = configName;
                    // check for extra characters
                    if (configName.Length > 15)
                    {
                        // remove last character
                        configNameNew = configName.Substring(0, configName.Length - 1);
                    }
                    // update actual string if necessary
                    ApplicationService.PipeConfigDetails.ConfigTechName = configNameNew;

                }
                catch (Exception e)
                {
                    var error = "Problem with Tech Name";
                    LogFile.LogError(function, error, e);
                }
            });
        }
    }
}
