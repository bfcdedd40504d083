/*
 * Runs a live zero session: Toggle starts or stops a background polling loop, opens a live plot
 * window, and writes a start or stop flag to the device when it is connected. Begin copies the
 * detail attributes into an array on the UI thread, marks polling active and starts Pooling as a
 * task. Pooling reads every attribute about every 1.5 seconds until its token is cancelled, and
 * updates each display's label and value. One attribute's value is plotted against elapsed time.
 * Cancel, a DISCONNECTED notice or closing the plot window ends the loop through the shared
 * CancellationTokenSource and the IsPollingActive flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Series;

using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Data;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Factory;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Observer.Abstract;
using Diagnostic.Common.States.Abstract;

using DiagnosticGui.Constants;
using DiagnosticGui.ViewModels;
using DiagnosticGui.Service.Abstract;
using Prism.Events;
using Diagnostic.Common.Data.Abstract;
using Prism.Services.Dialogs;

namespace DiagnosticGui.Controller
{
    public class LiveF4600Controller : ITransferController<LiveF4600ViewModel>, IActivityNotifier, IStateToggle<bool>, INotified<ApplicationStates>
    {
        private readonly IApplicationService applicationService; 
        private readonly IDataService dataService;
        private readonly IFactory<PlotModel> plotModelFactory;
        private readonly IWindowService windowService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Begin creates a new source each time, and Pooling reads its token. A Cancel before any
        /// Begin skips the signal through the null check.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Pause flips this flag. While it is true, Pooling skips reads but keeps waiting, so the
        /// loop stays alive and resumes on the next flip.
        /// </summary>
        private bool isPaused;
        public LiveF4600Controller(IApplicationService applicationService, IDataService dataService, IFactory<PlotModel> plotModelFactory, IWindowService windowService, IEventAggregator eventAggregator)
        {
            this.applicationService = applicationService; 
            this.dataService = dataService;
            this.plotModelFactory = plotModelFactory;
            this.windowService = windowService;
            this.eventAggregator = eventAggregator;
        }
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }
        public Task Begin()
        {
            cancellationTokenSource = new CancellationTokenSource();

            Action pooling = Pooling;
            
            // Invoke blocks until the UI thread has filled the array, so the array is complete
            // before the polling task reads it. Each attribute must be an IDataDisplay, or the
            // cast throws.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                attributes = new IDataDisplay[applicationService.LiveF4600Details.Attributes.Count];

                for( int i = 0; i < attributes.Length; i++) {
                    attributes[i] = (IDataDisplay)applicationService.LiveF4600Details.Attributes[i];
                }
            }));
            
            applicationService.LiveF4600Details.IsPollingActive = true;
            
            ActivityHandler?.Invoke(this, new ActivityArgs(true, true));

            // The token only stops the task from starting if it is already cancelled. After that,
            // Pooling checks the token itself between sweeps.
            return Task.Factory.StartNew(pooling, cancellationTokenSource.Token);
        
        }
        
        public Task Pause()
        {            
            isPaused = !isPaused;
            
            return Task.CompletedTask;
        }

        public Task Cancel()
        {
            // Pooling sees the cancellation only at the top of its loop, so a sweep or delay
            // already in progress still finishes first.
            cancellationTokenSource?.Cancel();

            applicationService.LiveF4600Details.IsPollingActive = false;

            dataArray.Clear();

            ActivityHandler?.Invoke(this, new ActivityArgs(false));

            return Task.CompletedTask;
        }
        public Task Reset()
        {
            return Task.CompletedTask;
        }

        public void Update(ApplicationStates state)
        {   
            // Only a DISCONNECTED state while polling is active has any effect.
            if(state == ApplicationStates.DISCONNECTED)
            {
                if(applicationService.LiveF4600Details.IsPollingActive)
                {
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Seconds to wait after each sweep, used as the Pooling delay.
        /// </summary>
        private readonly float iterationFrequency = 1.50f;
        /// <summary>
        /// Origin of the plot's time axis and the time shown in the plot title. Toggle resets it on
        /// each start.
        /// </summary>
        private DateTime startTime = DateTime.Now;

        private readonly IList<DataPoint> dataArray = new List<DataPoint>();

        public async Task Toggle(bool value)
        {
            var functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            string liveFlag = string.Empty;

            // A call with true while polling is already active falls into the else branch and
            // stops polling. Only a call made while idle starts it.
            if ( value && !applicationService.LiveF4600Details.IsPollingActive)
            {
                startTime = DateTime.Now;

                liveFlag = "1";

                // Begin's task is not awaited. It runs the polling loop and ends only after
                // cancellation.
                Begin();
            }
            else if( applicationService.LiveF4600Details.IsPollingActive)
            {
                liveFlag = "0";

                await Cancel();
            }

            if(value)
            {
                // Each call with true builds a fresh plot model, so points from an earlier session
                // are not carried over. AddZeroPoint writes into this model's first series.
                applicationService.LiveF4600Details.LiveZeroPlotModel = plotModelFactory.GetInstance();
                
                applicationService.LiveF4600Details.LiveZeroPlotModel.Title = String.Format("Serial Number {0}   {1:HH:mm:ss yyyy/MM/dd}", clsGlobals.DeviceSerialNumber, startTime);

                windowService.Show("LivePlotViewModel", 
                        new DialogParameters
                        {
                            { "NavParams.Title", "Diagnostic GUI - Live Zero" }, 
                            { "NavParams.Size", SizeToContent.Manual}, 
                            { "NavParam.Param", applicationService.LiveF4600Details.LiveZeroPlotModel},
                            { "NavParam.VoltageLabel", clsGlobals.GetAdjustedVoltageVariableLabel(this.applicationService.DeviceDetails.FirmwareVersion, dataService.Database) }
                        }
                        ,
                        (_) => 
                        {
                            // Closing the window calls Toggle(false), which cancels polling if it
                            // is active and sends the stop flag.
                            Toggle(false);
                        });
            }
            
            // liveFlag holds "1" after a start and "0" after a stop, and it is written only while
            // the data service is connected.
            if( dataService.IsConnected)
            {
                DataField dataField = new DataField("fmZeroStart");

                dataService.WriteAttribute(dataField, liveFlag, false, out ProtocolMsgType protocolMsgType);
            }
        }

        IDataDisplay[] attributes;
        private void Pooling()
        {
            CancellationToken token = cancellationTokenSource.Token;

            while(!token.IsCancellationRequested)
            {
                if(!isPaused)
                { 
                    UpdateLiveValues();
                }
                
                Task.Delay(TimeSpan.FromSeconds(iterationFrequency)).GetAwaiter().GetResult();
            }
        }

        private void UpdateLiveValues()
        {
            for( int i = 0; i < attributes.Length; i++)
            {
                // A failed read leaves the display's previous label and value in place.
                if(dataService.ReadAttribute(attributes[i].AttributeName, out clsDataContainer data, out ProtocolMsgType protocolMsgType) )
                {
                    // Matching is on the lower-cased name, so the name's casing does not change
                    // which label is set.
                    switch(attributes[i].AttributeName.ToLower()) 
                    {
                    
                        case "fmzerostatus":
                            attributes[i].ItemLabel = "Status:";
                            break;
                        case "fmcyclestogo":
                            attributes[i].ItemLabel = "Cycles To Go:";
                            break;
                        case "fmzeroaverages":
                            attributes[i].ItemLabel = "Running Zero:";
                            break;
                        case "fmoffset":
                            attributes[i].ItemLabel = "Zero Offset:";
                            break;
                        case "fmzeroretrycount":
                            attributes[i].ItemLabel = "Retries:";
                            break;
                        case "tofdeltazeroed":
                            // x is the seconds since startTime, rounded to three places by a
                            // format-and-parse round trip; for example, 12.34567 becomes 12.346. y
                            // is the value as a 32-bit float.
                            AddZeroPoint(new DataPoint(Double.Parse(DateTime.Now.Subtract(this.startTime).TotalSeconds.ToString("0.000")), data.F32type));

                            break;
                        default:
                        break;
                    }

                    // This runs for every successful read, including the plotted one. A null value
                    // leaves ItemValue null.
                    attributes[i].ItemValue = data.GetValue()?.ToString(); 
                }
            }
        }

        private void AddZeroPoint(DataPoint point)
        {
            // When the model is null, the lifted comparison is false, so points read before a plot
            // exists are dropped. Only a LineSeries in the first slot receives points.
            if(applicationService.LiveF4600Details.LiveZeroPlotModel?.Series.Count > 0)
            {
                if(applicationService.LiveF4600Details.LiveZeroPlotModel?.Series[0] is LineSeries ls)
                {
                    ls.Points.Add(point);
                
                    // Passing true refreshes the series data as well as redrawing, so the new
                    // point appears.
                    applicationService.LiveF4600Details.LiveZeroPlotModel.InvalidatePlot(true);
                }
            }
        }
    }
}
