using System;
using System.Reflection;
using System.Threading.Tasks;
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// Activation of the field characterization page: Begin activates, Cancel deactivates. While
    /// active the page lists the field characterization values the device holds, read again on
    /// each activation (and after a file load, through Toggle).
    /// </summary>
    public class FieldCharacterizationController : ITransferController<FieldCharacterizationViewModel>, IStateToggle<bool>
    {
        private readonly IDataService dataService;
        private readonly FieldCharacterizationDetailsViewModel details;

        public FieldCharacterizationController(IApplicationService applicationService, IDataService dataService)
        {
            this.dataService = dataService;
            details = applicationService.FieldCharacterizationDetails;
        }

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public Task Begin()
        {
            return Toggle(true);
        }

        public Task Pause()
        {
            return Task.CompletedTask;
        }

        public Task Cancel()
        {
            return Toggle(false);
        }

        public Task Reset()
        {
            return Toggle(false);
        }

        /// <summary>
        /// true reads the values from the device and marks the page active; false only marks it
        /// inactive.
        /// </summary>
        public Task Toggle(bool value)
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                var operation = value ? DeviceOperation.FIELD_CHAR_ACTIVATE : DeviceOperation.FIELD_CHAR_DEACTIVATE;
                try
                {
                    if (value)
                    {
                        dataService.ReadFieldCharacterizationAttributes();
                    }

                    details.IsActive = value;
                    LogFile.LogInfo(function, "Field Characterization " + (value ? "Activated" : "Deactivated"));
                    DeviceEvents.ExportDeviceEvent(function, operation, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function, (value ? "Activating" : "Deactivating") + " Field Characterization", ex, false, false, false);
                }
            });
        }
    }
}
