/*
 * Downloads a waveform from the device in a set number of reads and turns it into a plot. Begin
 * copies the read count and byte stride from the shared details, marks a download active and
 * starts Downloading on a task. Downloading reads the waveform attribute every 0.1 seconds and
 * decodes byte pairs into points along a running x index. After the loop it stores a plot model
 * built from all collected points. Cancel or a DISCONNECTED notice stops the loop through the
 * token, and the finally block clears the active flag and reports the end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using OxyPlot;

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

using DiagnosticGui.Constants;
using DiagnosticGui.ViewModels;
using DiagnosticGui.ViewModels.Details;
using DiagnosticGui.Service.Abstract;
using Prism.Events;

namespace DiagnosticGui.Controller
{
    internal class LiveF4600WaveformController : ITransferController<LiveF4600DetailsViewModel>, IActivityNotifier, INotified<ApplicationStates>
    {
        private readonly IApplicationService applicationService; 
        private readonly IDataService dataService;
        private readonly IFactory<PlotModel> plotModelFactory;
        private CancellationTokenSource cancellationTokenSource;

        private bool isPaused;
        /// <summary>
        /// Number of loop passes to make. It is copied at Begin, so later changes to the details do
        /// not affect a running download.
        /// </summary>
        private int readCount;
        /// <summary>
        /// Byte stride between samples within one read, also copied at Begin.
        /// </summary>
        private int sequence;
        public LiveF4600WaveformController(IApplicationService applicationService, IDataService dataService, IFactory<PlotModel> plotModelFactory, IEventAggregator eventAggregator)
        {
            this.applicationService = applicationService; 
            this.dataService = dataService;
            this.plotModelFactory = plotModelFactory;
        }
        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        /// <summary>
        /// Seconds to wait after each pass, whether paused or not.
        /// </summary>
        private readonly float iterationFrequency = 0.1f;
        
        public Task Begin()
        {
            cancellationTokenSource = new CancellationTokenSource();
            
            Action downloading = Downloading;
            
            applicationService.LiveF4600Details.IsDownloadActive = true;
        
            readCount = applicationService.LiveF4600Details.WaveformSequenceReadCount;

            sequence = applicationService.LiveF4600Details.WaveformSequenceCount;

            ActivityHandler?.Invoke(this, new ActivityArgs(true, true));

            return Task.Factory.StartNew(downloading, cancellationTokenSource.Token);
        }
        
        public Task Pause()
        {
            isPaused = !isPaused;
            
            return Task.CompletedTask;
        }

        public Task Cancel()
        {
            cancellationTokenSource?.Cancel();

            applicationService.LiveF4600Details.IsDownloadActive = false;

            ActivityHandler?.Invoke(this, new ActivityArgs(false));

            return Task.CompletedTask;
        }
        public Task Reset()
        {
            return Task.CompletedTask;
        }

        public void Update(ApplicationStates state)
        {   
            if(state == ApplicationStates.DISCONNECTED)
            {
                if(applicationService.LiveF4600Details.IsDownloadActive)
                {
                    Cancel();
                }
            }
        }
        private void Downloading() 
        {
            var currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            try
            {
                int readCounter = 0;
                CancellationToken token = cancellationTokenSource.Token;

                List<DataPoint> waveformPoints = new List<DataPoint>();

                uint counter = 0;

                // The loop ends after readCount unpaused passes or on cancellation. While paused
                // it neither reads nor counts.
                while(!token.IsCancellationRequested && (readCounter < readCount))
                {
                    if(!isPaused)
                    {
                        if(dataService.ReadAttribute(applicationService.LiveF4600Details.WaveformAttribute, out clsDataContainer data, out ProtocolMsgType protocolMsgType))
                        {
                            var values = data.Bytearray;
                            
                            // Each sample is a big-endian 16-bit value starting at i; with a
                            // stride of 2, bytes 1,2,3,4 give 258 and 772. The i + 1 bound drops a
                            // trailing lone byte.
                            for ( int i = 0; i + 1 < values.Length; i += sequence)
                            {
                                int pt = ( values[i] * 256 ) + values[i + 1]; 

                                waveformPoints.Add(new DataPoint(counter, pt));

                                // counter carries on across reads, so points from later reads
                                // continue the x axis instead of restarting at zero.
                                counter++;
                            }
                        }
                        
                        // A failed read still counts as a pass, so a download can end with fewer
                        // points than the reads would give.
                        readCounter++;
                    }
                    
                    Task.Delay(TimeSpan.FromSeconds(iterationFrequency)).GetAwaiter().GetResult();
                }

                // This is also reached after cancellation, so a cancelled download still plots the
                // points read so far. An exception skips it and leaves the earlier plot model.
                applicationService.LiveF4600Details.WaveformPlotModel = plotModelFactory.GetInstance(waveformPoints);
            
            }
            catch (Exception ex) 
            {
                LogFile.LogError(currentMethodName, ex.Message, ex, false, false, false);

            } finally {

                // This runs on every exit. After Cancel, it reports the end a second time.
                applicationService.LiveF4600Details.IsDownloadActive = false;

                ActivityHandler?.Invoke(this, new ActivityArgs(false));
            }
        }
    }
}
