using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Events;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.ViewModels.Menu;
using DynamicData;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// Reads the elbow correction page from the device: the elbow correction attributes of the
    /// database into the data service's elbow item list, and the obstruction type, distance and
    /// orientation choices. ElbowReadingPending is true while a reading runs (Load stays disabled).
    /// </summary>
    public class ElbowCorrectionController : ITransferController<ElbowCorrectionViewModel>
    {
        private readonly IDataService dataService;
        private readonly ElbowCorrectionDetailsViewModel details;

        /// <summary>
        /// Set by Cancel; the reading running stops before its next attribute.
        /// </summary>
        private bool cancelRequested;

        /// <summary>
        /// Changes a list that the page's combo boxes are bound to on the UI thread, as the pipe
        /// page's own handlers do: the reading runs on a worker thread.
        /// </summary>
        private readonly Action<Action> onUiThread = change => Application.Current.Dispatcher.Invoke(change);

        public ElbowCorrectionController(IApplicationService applicationService, IDataService dataService)
        {
            this.dataService = dataService;
            details = applicationService.ElbowCorrectionDetails;
        }

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public Task Begin()
        {
            cancelRequested = false;
            return Task.Factory.StartNew(ReadElbowCorrection);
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

        private void ReadElbowCorrection()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            if (dataService.Database == null || !dataService.Database.IsLoaded)
            {
                return;
            }

            details.ElbowReadingPending = true;
            try
            {
                DeviceEvents.UpdateLogStartLocation(function, DeviceOperation.ELBOW_READ_ALL);

                var items = new List<clsElbowCorrectionItem>();
                foreach (var name in dataService.Database.GetListOfElbowAttributes())
                {
                    if (cancelRequested)
                    {
                        return;
                    }

                    if (dataService.ReadAttribute(name, out var value, out _))
                    {
                        items.Add(new clsElbowCorrectionItem(name, value.PrintString(true)));
                    }
                }

                if (dataService is ICSVAttributeProvider provider)
                {
                    provider.DeviceElbowItemsSource.Edit(list =>
                    {
                        list.Clear();
                        list.AddRange(items);
                    });
                }

                // The choices are filled at connection; here the values the device holds now are
                // selected again.
                foreach (var pick in new[] { details.ElbowObstructionType, details.ElbowObstructionDistance, details.ElbowOrientation })
                {
                    if (cancelRequested)
                    {
                        return;
                    }

                    SelectDeviceValue(pick);
                }

                DeviceEvents.ExportDeviceEvent(function, DeviceOperation.ELBOW_READ_ALL, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength());
            }
            catch (Exception ex)
            {
                LogFile.LogError(function, "Reading Elbow Correction Attributes", ex, false, false, false);
            }
            finally
            {
                details.ElbowReadingPending = false;
            }
        }

        private void SelectDeviceValue(LabelPickInputViewModel pick)
        {
            if (pick.Values.Count == 0)
            {
                onUiThread(() => ComboBoxFunctions.PopulateAvailableAttributeComboBoxList(pick.AttributeName, pick, dataService.Database));
                return;
            }

            pick.InputValue = null;
            pick.InitSelectedValue();
        }
    }
}
