/*
 * Loads the alarm, warning and notice texts each time the page is navigated to. OnNavigated clears
 * the bound AlarmWarnings collection through the UI dispatcher and then runs AddData on the
 * caller's thread. AddData reads every register whose class ID equals ClassTarget and keeps the
 * readable ones whose text is longer than three characters. It adds them sorted by type, again
 * through the dispatcher. The token can stop the scan between registers, and when the scan
 * finishes with no items a single placeholder of type None is shown.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.ViewModels;
using DiagnosticGui.ViewModels.Details;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DiagnosticGui.ViewModels
{
    public class AlarmWarningViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Bound list; this class changes it only through the dispatcher, so additions made off the
        /// UI thread reach it there.
        /// </summary>
        public ObservableCollection<AlarmWarningItemViewModel> AlarmWarnings { get; } = new ObservableCollection<AlarmWarningItemViewModel>();
        private readonly IDataService dataService;
        /// <summary>
        /// Class ID that selects the registers read by AddData.
        /// </summary>
        private const byte ClassTarget = 130;
        public AlarmWarningViewModel(IDataService dataService) 
        {
            this.dataService = dataService;
        }

        protected override Task OnNavigated(NavigationContext context, CancellationToken token)
        {
            Application.Current?.Dispatcher.Invoke(() => {
                AlarmWarnings.Clear();
            });

            AddData(token);

            return base.OnNavigated(context, token);
        }

        private void AddData(CancellationToken token)
        {
            // Lazy query over dbMain; the loop below evaluates it.
            IEnumerable<DataField> results = dataService.Database.dbMain.Values.Where(x => x.cIDList.ClassID == ClassTarget);
            IList<AlarmWarningItemViewModel> warnings = new List<AlarmWarningItemViewModel>();
            foreach (var register in results)
            {
                try
                {
                    bool success = dataService.ReadAttribute(register, out clsDataContainer container, out ProtocolMsgType _);
                        
                    if (success)
                    {
                        // Null text, and text of three characters or fewer, is skipped, so "Low"
                        // is dropped and "Low1" is kept.
                        if (container.Stringtype?.Length>3)
                        {
                            AlarmWarningItemViewModel dto = new AlarmWarningItemViewModel();
                            // Attributes 106, 107 and 108 set Alarm, Warning and Notice; any other
                            // attribute leaves Type at its default value.
                            if (register.cIDList.AttributeID == 106)
                            {
                                dto.Type = AlarmWarningType.Alarm;
                            }
                            if (register.cIDList.AttributeID == 107)
                            {
                                dto.Type = AlarmWarningType.Warning;
                            }
                            if (register.cIDList.AttributeID == 108)
                            {
                                dto.Type = AlarmWarningType.Notice;
                            }
                            dto.Value = $"{container.Stringtype}";
                            warnings.Add(dto);
                        }
                        
                    }
                }
                catch (Exception exception)
                {
                    // A failing read is logged and the scan goes on with the next register.
                    LogFile.LogError(nameof(AddData), exception.Message, exception);
                }

                if (token.IsCancellationRequested) break;
            }

            // On cancellation the collected items are dropped and no placeholder is added, so the
            // list stays cleared.
            if (!token.IsCancellationRequested)
            {
                // Sorted by the numeric order of AlarmWarningType, so items of one type stay
                // together.
                var ordered = warnings.OrderBy(x => x.Type);
                foreach (var eventLog in ordered)
                {
                    Application.Current?.Dispatcher.Invoke(() => {
                        AlarmWarnings.Add(eventLog);
                    });
                }
                // Zero means no register passed both the read and the length check.
                if (ordered.Count() == 0)
                {
                    AlarmWarningItemViewModel alarmLogempty = new AlarmWarningItemViewModel();
                    alarmLogempty.Value = "No Alarm or Warning at this time";
                    alarmLogempty.Type = AlarmWarningType.None;
                    Application.Current?.Dispatcher.Invoke(() => {
                        AlarmWarnings.Add(alarmLogempty);
                    });
                    
                }
            }
        }
    }
}
