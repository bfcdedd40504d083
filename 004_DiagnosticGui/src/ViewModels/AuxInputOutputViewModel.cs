/*
 * View model for an auxiliary input/output page that reads and writes device AUX settings through
 * the data service. Navigation rebuilds the per-instance AUX categories only after the data
 * service has raised DataReady, and it recomputes the meter factor on every visit. The write
 * command sends each selected or typed AUX setting to the device as a named attribute, then logs
 * the operation. The meter-factor command checks three text fields and derives the
 * pulses-per-gallon figure from two of them. The alarm command swaps the analog-output range
 * choices depending on whether the analog-output alarm is enabled.
 */
using Diagnostic.Common;
using Diagnostic.Common.Command;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels.Menu;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagnosticGui.ViewModels
{
    /// <summary>
    /// Builds its categories from the AUX database tables, and uses ApplicationService.AuxIODetails
    /// as the shared state that the page edits and the commands read and write.
    /// </summary>
    public class AuxInputOutputViewModel : NavigationViewModelBase
    {
        private readonly IContainerProvider container;
        private readonly IDataService dataService;
        private readonly IAccessLevelService accessLevelService;
        private readonly IUserMessageService userMessageService;
        public IApplicationService ApplicationService { get; }
        /// <summary>
        /// Starts true so the first navigation builds the categories; OnDataReady sets it again
        /// after a reload, and OnNavigated clears it.
        /// </summary>
        private bool isRefresh = true;

        public ICommand WriteValuesCommand { get; }
        public ICommand MeterFactorNeedsUpdateCommand { get; }
        public ICommand AlarmUpdatedCommand { get; }

        /// <summary>
        /// Bound to the view, so it is only changed inside Dispatcher.Invoke; the categories it
        /// holds are disposed here before being dropped.
        /// </summary>
        public ObservableCollection<AuxCategoryViewModel> Categories { get; }

        public AuxInputOutputViewModel(IApplicationService applicationService, IContainerProvider container,
            IDataService dataService, IAccessLevelService accessLevelService, IUserMessageService userMessageService)
        {
            ApplicationService = applicationService;
            WriteValuesCommand = new AsyncCommand(OnWriteValues);
            MeterFactorNeedsUpdateCommand = new AsyncCommand(onMeterFactorUpdateValue);
            AlarmUpdatedCommand = new AsyncCommand(onAlarmUpdateValue);
            this.container = container;
            this.dataService = dataService;
            this.accessLevelService = accessLevelService;
            this.userMessageService = userMessageService;
            Categories = new ObservableCollection<AuxCategoryViewModel>();

            // The handler only flags a rebuild; nothing reloads until the page is next navigated
            // to.
            dataService.DataReady += OnDataReady;
        }

        /// <summary>
        /// The category rebuild depends on isRefresh, but the meter factor is recomputed on every
        /// navigation.
        /// </summary>
        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            if (isRefresh)
            {
                // Cleared before the rebuild starts, so a DataReady raised during the rebuild sets
                // it again and causes another rebuild on the next visit.
                isRefresh = false;

                // Each old category is disposed before the collection is cleared, on the UI thread
                // because the view observes Categories.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Categories.Count > 0)
                    {
                        foreach (var cat in Categories)
                        {
                            cat.Dispose();
                        }

                        Categories.Clear();
                    }
                });

                // For any other device type the list is left empty after the clear above.
                if (clsGlobals.DeviceType == DeviceType.Insertion || clsGlobals.DeviceType == DeviceType.InsertionMidLine)
                {
                    // Entries are grouped by instance ID; for example, IDs 0, 1, 1, 2 give groups
                    // 0, 1 and 2, where group 0 is skipped and categories "AUX 1" and "AUX 2" are
                    // created.
                    var groups = dataService.Database.dbAux.Values.GroupBy(x => x.cIDList.InstanceID);

                    foreach (var group in groups)
                    {
                        if (group.Key != 0)
                        {
                            var category = container.Resolve<AuxCategoryViewModel>();
                            category.Name = $"AUX {group.Key}";
                            category.Instances = new byte[] { group.Key };

                            // The category is added on the UI thread first, and Load then runs on
                            // the navigation thread after the add.
                            Application.Current.Dispatcher.Invoke(() => { Categories.Add(category); });

                            category.Load();
                        }
                    }
                }
            }

            // The returned task is not awaited, so navigation continues while the meter factor is
            // computed on a background task.
            onMeterFactorUpdateValue();
            return base.OnNavigated(context, token);
        }

        /// <summary>
        /// Runs on a background task and writes the attributes one by one in the order below. An
        /// exception stops the remaining writes, while earlier writes stay sent, and the catch logs
        /// it.
        /// </summary>
        private Task OnWriteValues()
        {
            // Captured outside the lambda, because inside it GetCurrentMethod would report the
            // lambda's generated method rather than this one.
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Marks where the log stands before the writes, so ExportDeviceEvent below can
                    // export the log from this point.
                    DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.AUXCONFIG_WRITE);

                    // An access level of zero or below shows the error and returns before any
                    // attribute is written.
                    if (accessLevelService.CurrentAccess <= 0)
                    {
                        var operation = "Insufficient Access level ";
                        var message = "Writing Pipe configuration";
                        userMessageService.ShowAccessLevelError(AccessLevelOperation.RELOAD, operation, message,
                            accessLevelService.CurrentAccess);
                        return;
                    }

                    int cIndex;
                    string strValue;
                    DataField dataField;
                    ProtocolMsgType msgtype;

                    // Each picklist setting sends the ItemValue of its selected entry, not its
                    // label; an index outside Values throws into the catch below.
                    cIndex = ApplicationService.AuxIODetails.DO1Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.DO1Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOut1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.PulseDuration1.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.PulseDuration1.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseDur1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.ScalePulse1Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.ScalePulse1Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseFactor1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.DO2Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.DO2Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOut2");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.PulseDuration2.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.PulseDuration2.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseDur2");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.ScalePulse2Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.ScalePulse2Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseFactor2");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.DO3Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.DO3Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOut3");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.PulseDuration3.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.PulseDuration3.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseDur3");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.ScalePulse3Config.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.ScalePulse3Config.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgAuxOutPulseFactor3");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.FlowRateUnits.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.FlowRateUnits.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgFlowUnits");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.VolumeUnits.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.VolumeUnits.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("cfgVolumeUnits");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    // Free-text fields are sent as typed, without parsing;
                    // onMeterFactorUpdateValue is what checks them.
                    strValue = ApplicationService.AuxIODetails.MaxFreqOut;
                    dataField = new DataField("maxFreqOutHz");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    strValue = ApplicationService.AuxIODetails.FreqMaxFlowGPM;
                    dataField = new DataField("flowAtMaxFreqGpm");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    strValue = ApplicationService.AuxIODetails.AOUTMax1;
                    dataField = new DataField("AOUTMax1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.AnalogOutAlarmEnable.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.AnalogOutAlarmEnable.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("AOUTAlarmEnable1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.AnalogOutRange.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.AnalogOutRange.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("AOUTSignalType1");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    cIndex = ApplicationService.AuxIODetails.AnalogOutDamping.SelectedIndex;
                    strValue = ApplicationService.AuxIODetails.AnalogOutDamping.Values[cIndex].ItemValue.ToString();
                    dataField = new DataField("UserFilterSelection");
                    dataService.WriteAttribute(dataField, strValue, false, out msgtype);

                    var meterfactor = ApplicationService.AuxIODetails.MeterFactorPPG;
                    ApplicationService.AuxIODetails.MeterFactorPPG = meterfactor;

                    // Exported after all writes, with the start location recorded above and the
                    // current log length as the end.
                    DeviceEvents.ExportDeviceEvent(function, DeviceOperation.AUXCONFIG_WRITE, clsGlobals.DeviceType,
                        clsGlobals.DeviceSerialNumber,
                        clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());

                    // Runs after the writes have already been sent, so it only warns. Inputs such
                    // as "0", "-3" or "12.5" all fail the integer and at-least-1 test.
                    if (!int.TryParse(ApplicationService.AuxIODetails.MeterFactorPPG, out var iInput) || iInput < 1)
                    {
                        var message = "Meter factor not correct";
                        var caption = "Configuration Error";
                        MessageBox.Show(message, caption, MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    var message = "Problem writing AUX Config Attributes";
                    LogFile.LogError(function, message, ex, true, false, false);
                }
            });
        }

        /// <summary>
        /// Parses MaxFreqOut and FreqMaxFlowGPM as floats and AOUTMax1 as an int. The first field
        /// that fails turns dark red and the method returns, leaving the other colours and the
        /// meter factor unchanged. Only when all three parse do they all turn dark green. AOUTMax1
        /// is checked but not used in the result.
        /// </summary>
        private Task onMeterFactorUpdateValue()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var sIn = ApplicationService.AuxIODetails.MaxFreqOut;
                    var sCONVF = ApplicationService.AuxIODetails.FreqMaxFlowGPM;
                    var sVolume = ApplicationService.AuxIODetails.AOUTMax1;

                    if (!float.TryParse(sIn, out var fIn))
                    {
                        ApplicationService.AuxIODetails.MaxFreqOutColor = Brushes.DarkRed;
                        return;
                    }

                    if (!float.TryParse(sCONVF, out var fConf))
                    {
                        ApplicationService.AuxIODetails.FreqMaxFlowGPMColor = Brushes.DarkRed;
                        return;
                    }

                    if (!int.TryParse(sVolume, out var iVolume))
                    {
                        ApplicationService.AuxIODetails.AOutMaxColor = Brushes.DarkRed;
                        return;
                    }

                    ApplicationService.AuxIODetails.MaxFreqOutColor = Brushes.DarkGreen;
                    ApplicationService.AuxIODetails.FreqMaxFlowGPMColor = Brushes.DarkGreen;
                    ApplicationService.AuxIODetails.AOutMaxColor = Brushes.DarkGreen;


                    // Meter factor is the maximum frequency times 60 divided by the flow at that
                    // frequency. For example, 1000 Hz at 600 GPM gives 60000 / 600 = 100.
                    // Math.Round uses banker's rounding, so 100.5 becomes 100. Float division by
                    // zero does not throw, so a zero flow reaches the cast as infinity or NaN.
                    var iMeter = (int)Math.Round(fIn * 60 / fConf);
                    ApplicationService.AuxIODetails.MeterFactorPPG = iMeter.ToString();
                    LogFile.ConsoleDebug(function, "updated MeterFactor to" + ApplicationService.AuxIODetails.MeterFactorPPG);
                }
                catch (Exception ex)
                {
                    var message = "Problem updating meter factor";
                    LogFile.LogError(function, message, ex, false, false, false);
                }
            });
        }

        /// <summary>
        /// Picks the analog-output signal picklist based on the alarm-enable selection. It rebuilds
        /// the AnalogOutRange choices from that picklist and reselects a value.
        /// </summary>
        private Task onAlarmUpdateValue()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            // The list is filled on the background task and only handed to AnalogOutRange on the
            // UI thread.
            var items = new List<LabelValueViewModel>();
            var mypicklist = "";
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // While IsFirstLoadfromDevice is set, the range choices are left as they are.
                    if (ApplicationService.PipeConfigDetails.IsFirstLoadfromDevice)
                        return;

                    // Selected index 0 uses the plain signal list; any other index uses the alarm
                    // variant.
                    if (ApplicationService.AuxIODetails.AnalogOutAlarmEnable.SelectedIndex == 0)
                        mypicklist = "AnalogOutSignalList";
                    else
                        mypicklist = "AnalogOutSignalAlarmList";

                    // Picklists are looked up by lower-cased name, so the lowercase form of each
                    // name must be the key in dbPickLists.
                    Diagnostic.Common.Data.PickList picklist = dataService.Database.dbPickLists[mypicklist.ToLower()];

                    // Values and Descriptions are read at the same index, so Descriptions needs at
                    // least as many entries as Values.
                    for (int i = 0; i < picklist.Values.Count; i++)
                    {
                        // The label is built as "value: description" and then passed through
                        // stripEnumfromPickList before display.
                        var strfull = picklist.Values[i] + ": " + picklist.Descriptions[i];
                        var item = new LabelValueViewModel()
                        {
                            AttributeName = ApplicationService.AuxIODetails.AnalogOutRange.AttributeName,
                            ItemValue = picklist.Values[i],
                            ItemLabel = dataService.stripEnumfromPickList(strfull),
                        };
                        items.Add(item);
                    }

                    // The old choices are cleared before the new ones are loaded, and the
                    // selection is re-applied only after the new list is in place.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ApplicationService.AuxIODetails.AnalogOutRange.Values.Clear();
                        ApplicationService.AuxIODetails.AnalogOutRange.InitValues(items);
                        ApplicationService.AuxIODetails.AnalogOutRange.InitSelectedValue();
                    });
                }
                catch (Exception ex)
                {
                    var message = "Problem updating Analog output Alarm";
                    LogFile.LogError(function, message, ex, false, false, false);
                }
            });
        }

        /// <summary>
        /// Raised by the data service after new data is ready; setting the flag makes the next
        /// OnNavigated dispose and rebuild the categories.
        /// </summary>
        private void OnDataReady(object sender, EventArgs e)
        {
            isRefresh = true;
        }
    }
}
