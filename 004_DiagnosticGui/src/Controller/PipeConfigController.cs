using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// Reads the pipe configuration page from the device, as the connection does: configuration
    /// type, then the standard material, schedule and size, or the custom material and diameters,
    /// the configurator name, the derived values and the date of the last configuration update.
    /// PipeReadingPending is true while it runs (Load stays disabled), and IsFirstLoadfromDevice
    /// keeps the page's cascades from replacing the choices read.
    /// </summary>
    public class PipeConfigController : ITransferController<PipeConfigViewModel>
    {
        private readonly IDataService dataService;
        private readonly PipeConfigDetailsViewModel details;
        private readonly DeviceDetailsViewModel deviceDetails;

        /// <summary>
        /// Set by Cancel; the reading running stops before its next step.
        /// </summary>
        private bool cancelRequested;

        /// <summary>
        /// Changes a list that the page's combo boxes are bound to on the UI thread, as the page's
        /// own handlers do: the reading runs on a worker thread.
        /// </summary>
        private readonly Action<Action> onUiThread = change => Application.Current.Dispatcher.Invoke(change);

        public PipeConfigController(IApplicationService applicationService, IDataService dataService)
        {
            this.dataService = dataService;
            details = applicationService.PipeConfigDetails;
            deviceDetails = applicationService.DeviceDetails;
        }

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public Task Begin()
        {
            cancelRequested = false;
            return Task.Factory.StartNew(ReadPipeConfig);
        }

        public Task Pause()
        {
            cancelRequested = true;
            return Task.CompletedTask;
        }

        public Task Cancel()
        {
            cancelRequested = true;
            return Task.CompletedTask;
        }

        public Task Reset()
        {
            cancelRequested = false;
            return Task.CompletedTask;
        }

        private void ReadPipeConfig()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (dataService.Database == null || !dataService.Database.IsLoaded)
            {
                return;
            }

            details.PipeReadingPending = true;
            details.IsFirstLoadfromDevice = true;
            try
            {
                // The values held are dropped, so each choice selects what the device holds now.
                details.PipeConfigurationType.InputValue = null;
                details.PipeMaterial.InputValue = null;
                details.PipeSchedule.InputValue = null;
                details.PipeSize.InputValue = null;

                onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("pipeconfigtype", details.PipeConfigurationType, dataService.Database));
                if (cancelRequested)
                {
                    return;
                }

                // Index 0 of the configuration types is the standard pipe, any other a custom one.
                if (details.PipeConfigurationType.SelectedIndex == 0)
                {
                    details.IsStandardPipe = true;
                    details.IsCustomPipe = false;
                    onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("pipestdmaterial", details.PipeMaterial, dataService.Database));
                    onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("PipestdSchedule", details.PipeSchedule, dataService.Database));
                    var schedule = "";
                    if (details.PipeSchedule.SelectedIndex >= 0 && details.PipeSchedule.Values.Count > 0)
                    {
                        schedule = details.PipeSchedule.Values[details.PipeSchedule.SelectedIndex].ItemLabel;
                    }
                    onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("Pipestdnominalsize", details.PipeSize, dataService.Database, schedule));
                }
                else
                {
                    details.IsStandardPipe = false;
                    details.IsCustomPipe = true;
                    onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList("PipeCustomMaterialGroup", details.PipeMaterial, dataService.Database));
                    details.CustomPipeID = Read("PipeCustomID", details.CustomPipeID);
                    details.CustomPipeOD = Read("PipeCustomOD", details.CustomPipeOD);
                }

                if (cancelRequested)
                {
                    return;
                }

                details.ConfigTechName = Read("FieldConfigTechName", details.ConfigTechName);
                details.TableVelocityNum = Read("velocityTableNum", details.TableVelocityNum);
                details.MaxStackH = Read("MaxStackHeight", details.MaxStackH);
                details.GaugeLength = Read("GaugeLength", details.GaugeLength);
                details.MeterLength = Read("MeterLength", details.MeterLength);
                details.RemainingStem = Read("MinimumExposedStem", details.RemainingStem);

                // The device stores a two-digit year: 24 is 2024.
                var year = Read("LastConfigUpdateYear", null);
                if (year != null)
                {
                    deviceDetails.FieldConfigDate = Read("LastConfigUpdateMonth", "1") + "/" + Read("LastConfigUpdateDay", "1") + "/" + (2000 + int.Parse(year));
                }
            }
            catch (Exception ex)
            {
                LogFile.LogError(function, "Reading Pipe Config Attributes", ex, false, false, false);
            }
            finally
            {
                details.IsFirstLoadfromDevice = false;
                details.PipeReadingPending = false;
            }
        }

        /// <summary>
        /// The attribute's value as text, or fallback when it cannot be read.
        /// </summary>
        private string Read(string attribute, string fallback)
        {
            return dataService.ReadAttribute(attribute, out var value, out _) ? value.PrintString(true) : fallback;
        }
    }
}
