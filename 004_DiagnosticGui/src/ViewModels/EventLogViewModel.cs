/*
 * Fills a list of event-log entries each time the view is navigated to. It clears the list, reads
 * every database attribute of class 0xB1 from the device, and decodes each non-empty byte array
 * into a date, an event type and an optional value. It then adds the entries newest first, one at
 * a time on the UI thread. Cancellation stops the reading, and once cancelled no entries are
 * added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.ViewModels.Details;
using Prism.Regions;

namespace DiagnosticGui.ViewModels
{
    public class EventLogViewModel : NavigationViewModelBase
    {
        private readonly IDataService dataService;
        private const byte ClassTarget = 0xB1;

        public ObservableCollection<EventLogItemViewModel> Events { get; } = new ObservableCollection<EventLogItemViewModel>();

        public EventLogViewModel(IDataService dataService)
        {
            this.dataService = dataService;
        }

        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                Events.Clear();
            });
            // Runs synchronously, so every attribute is read from the device before
            // base.OnNavigated is called.
            AddData(token);
            return base.OnNavigated(context, token);
        }

        private void AddData(CancellationToken token)
        {
            var datas = dataService.Database.dbMain.Values.Where(x => x.cIDList.ClassID == ClassTarget);
            IList<EventLogItemViewModel> eventLogs = new List<EventLogItemViewModel>();
            foreach (var data in datas)
            {
                try
                {
                    // Attributes that fail to read or return no bytes are skipped without an
                    // entry.
                    if (dataService.ReadAttribute(data, out var result, out ProtocolMsgType msgType))
                    {
                        if (result?.Bytearray?.Length > 0)
                        {
                            // The year byte is an offset from 2000. Component bytes that DateTime
                            // rejects, or an array too short for these indexes, throw and are
                            // caught below, which drops only that entry.
                            var eventLog = new EventLogItemViewModel
                            {
                                Date = new DateTime(2000 + result.Bytearray![(int)EventLogResult.YEAR], result.Bytearray[(int)EventLogResult.MONTH], result.Bytearray[(int)EventLogResult.DAY], result.Bytearray[(int)EventLogResult.HOURE], result.Bytearray[(int)EventLogResult.MINUTE], result.Bytearray[(int)EventLogResult.SECOND]),
                                Type = (EventLogType)result.Bytearray![(int)EventLogResult.TYPE]
                            };
                            // The value byte is optional; shorter records leave Value unset.
                            if (result.Bytearray?.Length > (int)EventLogResult.DATA)
                            {
                                eventLog.Value = result.Bytearray![(int)EventLogResult.DATA];
                            }
                            eventLogs.Add(eventLog);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogFile.LogError(nameof(AddData), ex.Message, ex, false, false);
                }

                // Checked after every attribute, so a cancelled navigation stops reading at the
                // next entry.
                if (token.IsCancellationRequested)
                {
                    break;
                }
            }

            // A cancelled pass discards everything read so far rather than showing a partial list.
            if (token.IsCancellationRequested)
            {
                return;
            }

            foreach (var eventLog in eventLogs.OrderByDescending(x => x.Date))
            {
                // Each entry is marshalled to the UI thread separately; if there is no
                // Application, nothing is added.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Events.Add(eventLog);
                });
            }
        }
    }
}
