/*
 * Holds the text shown in a live readout view: ten value and label pairs, zeroing status labels
 * and values, a polling flag, a zero plot and a list of interpolated calibration items. Every
 * scalar member is a string or a bool that is set from outside through SetProperty. Nothing in the
 * class computes them, so any formatting they carry comes from the caller. The only wiring here is
 * in the constructor, which binds InterpolationItems to the service's InterpolationValues when
 * that service is an ICSVAttributeProvider. Several text members start with a value, so the view
 * shows them before the first update arrives.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Prism.Mvvm;

using DynamicData;
using DiagnosticGui.ViewModels.Menu;

using Diagnostic.Common.Data;
using Diagnostic.Common.Data.Abstract;
using Diagnostic.Common.Services.Abstract;

using ReactiveUI;
using OxyPlot;

namespace DiagnosticGui.ViewModels.Details
{
    public class LiveDetailsViewModel : BindableKeyValue
    {

        /// <summary>
        /// Assigned by Bind in the constructor. It stays null when the data service is not an
        /// ICSVAttributeProvider, and a view bound to InterpolationItems then shows nothing.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CalibrationInterpolatedItem> interpolationItems;
        public ReadOnlyObservableCollection<CalibrationInterpolatedItem> InterpolationItems => this.interpolationItems;

        /// <summary>
        /// LiveValue1 to LiveValue10, like LiveLabel1 to LiveLabel10 further down, start null and
        /// stay null until a caller assigns them. The class holds no link between a value and its
        /// label.
        /// </summary>
        private string liveValue1;
        public string LiveValue1
        {
            get => liveValue1;
            set => SetProperty(ref liveValue1, value);
        }

        private string liveValue2;
        public string LiveValue2
        {
            get => liveValue2;
            set => SetProperty(ref liveValue2, value);
        }

        private string liveValue3;
        public string LiveValue3
        {
            get => liveValue3;
            set => SetProperty(ref liveValue3, value);
        }

        private string liveValue4;
        public string LiveValue4
        {
            get => liveValue4;
            set => SetProperty(ref liveValue4, value);
        }

        private string liveValue5;
        public string LiveValue5
        {
            get => liveValue5;
            set => SetProperty(ref liveValue5, value);
        }

        private string liveValue6;
        public string LiveValue6
        {
            get => liveValue6;
            set => SetProperty(ref liveValue6, value);
        }

        private string liveValue7;
        public string LiveValue7
        {
            get => liveValue7;
            set => SetProperty(ref liveValue7, value);
        }

        private string liveValue8;
        public string LiveValue8
        {
            get => liveValue8;
            set => SetProperty(ref liveValue8, value);
        }

        private string liveValue9;
        public string LiveValue9
        {
            get => liveValue9;
            set => SetProperty(ref liveValue9, value);
        }

        private string liveValue10;
        public string LiveValue10
        {
            get => liveValue10;
            set => SetProperty(ref liveValue10, value);
        }

        /// <summary>
        /// The labels are settable properties rather than constants, so callers can retitle a
        /// readout at run time through the same setter path as the values.
        /// </summary>
        private string liveLabel1;
        public string LiveLabel1
        {
            get => liveLabel1;
            set => SetProperty(ref liveLabel1, value);
        }

        private string liveLabel2;
        public string LiveLabel2
        {
            get => liveLabel2;
            set => SetProperty(ref liveLabel2, value);
        }

        private string liveLabel3;
        public string LiveLabel3
        {
            get => liveLabel3;
            set => SetProperty(ref liveLabel3, value);
        }

        /// <summary>
        /// Unlike the other labels, this one starts as an empty string, so code that reads
        /// LiveLabel4 before its first assignment gets a non-null value. LiveRawDetailsViewModel
        /// does the same.
        /// </summary>
        private string liveLabel4 = string.Empty;
        public string LiveLabel4
        {
            get => liveLabel4;
            set => SetProperty(ref liveLabel4, value);
        }

        private string liveLabel5;
        public string LiveLabel5
        {
            get => liveLabel5;
            set => SetProperty(ref liveLabel5, value);
        }

        private string liveLabel6;
        public string LiveLabel6
        {
            get => liveLabel6;
            set => SetProperty(ref liveLabel6, value);
        }

        private string liveLabel7;
        public string LiveLabel7
        {
            get => liveLabel7;
            set => SetProperty(ref liveLabel7, value);
        }

        private string liveLabel8;
        public string LiveLabel8
        {
            get => liveLabel8;
            set => SetProperty(ref liveLabel8, value);
        }

        private string liveLabel9;
        public string LiveLabel9
        {
            get => liveLabel9;
            set => SetProperty(ref liveLabel9, value);
        }

        private string liveLabel10;
        public string LiveLabel10
        {
            get => liveLabel10;
            set => SetProperty(ref liveLabel10, value);
        }

        private string elect1Active;
        public string Elect1Active
        {
            get => this.elect1Active;
            set => SetProperty(ref this.elect1Active, value);
        }

        private string afterLinear;
        public string AfterLinear
        {
            get => afterLinear;
            set => SetProperty(ref afterLinear, value);
        }

        /// <summary>
        /// The zeroing members come in label and value pairs, ZeroStatusLabel with ZeroStatus,
        /// CyclesToGoLabel with CyclesToGo, and so on down to ZeroLabel with Zero. As with the live
        /// values, nothing in the code ties the two halves of a pair together.
        /// </summary>
        private string zeroStatus;
        public string ZeroStatus
        {
            get => zeroStatus;
            set => SetProperty(ref zeroStatus, value);
        }

        private string zeroStatusLabel;
        public string ZeroStatusLabel
        {
            get => zeroStatusLabel;
            set => SetProperty(ref zeroStatusLabel, value);
        }

        private string cyclesToGoLabel;
        public string CyclesToGoLabel
        {
            get => cyclesToGoLabel;
            set => SetProperty(ref cyclesToGoLabel, value);
        }

        private string cyclesToGo;
        public string CyclesToGo
        {
            get => cyclesToGo;
            set => SetProperty(ref cyclesToGo, value);
        }

        private string averagesLabel;
        public string AveragesLabel
        {
            get => averagesLabel;
            set => SetProperty(ref averagesLabel, value);
        }

        /// <summary>
        /// Starts as "0", so the view shows a number before the first poll instead of an empty
        /// field.
        /// </summary>
        private string averages = "0";
        public string Averages
        {
            get => averages;
            set => SetProperty(ref averages, value);
        }

        private string previousStatusLabel;
        public string PreviousStatusLabel
        {
            get => previousStatusLabel;
            set => SetProperty(ref previousStatusLabel, value);
        }

        private string previousStatus;
        public string PreviousStatus
        {
            get => previousStatus;
            set => SetProperty(ref previousStatus, value);
        }

        private string previousOffsetLabel;
        public string PreviousOffsetLabel
        {
            get => previousOffsetLabel;
            set => SetProperty(ref previousOffsetLabel, value);
        }

        private string previousOffset;
        public string PreviousOffset
        {
            get => previousOffset;
            set => SetProperty(ref previousOffset, value);
        }

        private string retriesLabel;
        public string RetriesLabel
        {
            get => retriesLabel;
            set => SetProperty(ref retriesLabel, value);
        }

        private string retries;
        public string Retries
        {
            get => retries;
            set => SetProperty(ref retries, value);
        }

        private string offsetLabel;
        public string OffsetLabel
        {
            get => offsetLabel;
            set => SetProperty(ref offsetLabel, value);
        }

        /// <summary>
        /// Starts as "0.00000", and Zero below starts as "1.00000". Both are initial text that the
        /// first assignment replaces, and the class never parses either one.
        /// </summary>
        private string offset = "0.00000";
        public string Offset
        {
            get => offset;
            set => SetProperty(ref offset, value);
        }

        private string zeroLabel;
        public string ZeroLabel
        {
            get => zeroLabel;
            set => SetProperty(ref zeroLabel, value);
        }

        private string zero = "1.00000";
        public string Zero
        {
            get => zero;
            set => SetProperty(ref zero, value);
        }

        /// <summary>
        /// Starts as "1" while TableIndex itself starts null, so the label shows text before any
        /// index is known.
        /// </summary>
        private string tableIndexLabel = "1";
        public string TableIndexLabel
        {
            get => this.tableIndexLabel;
            set => SetProperty(ref this.tableIndexLabel, value);
        }

        private string tableIndex;
        public string TableIndex
        {
            get => tableIndex;
            set => SetProperty(ref tableIndex, value);
        }

        /// <summary>
        /// A plain flag for the view; setting it does not start or stop anything in this class.
        /// </summary>
        private bool pollingActive = false;
        public bool PollingActive
        {
            get => pollingActive;
            set => SetProperty(ref pollingActive, value);
        }

        /// <summary>
        /// Only replacing the PlotModel goes through the setter. Edits inside an existing model do
        /// not, and OxyPlot redraws them only after InvalidatePlot is called on the model.
        /// </summary>
        private PlotModel liveZeroPlotModel;
        public PlotModel LiveZeroPlotModel
        {
            get => this.liveZeroPlotModel;
            set => SetProperty(ref this.liveZeroPlotModel, value);
        }

        /// <summary>
        /// Takes the service only to wire the interpolation list; every other member keeps its
        /// initial value until callers set it.
        /// </summary>
        public LiveDetailsViewModel(IDataService dataService)
        {

            // Transform runs before ObserveOn, so the cast happens on whatever thread the source
            // publishes from. Only the resulting change sets move to the UI thread before Bind
            // applies them.
            if (dataService is ICSVAttributeProvider provider)
            {


                // Each interpolation value is shown as its CalibrationInterpolatedItem and
                // bound on the UI thread. The subscription is not disposed.
                provider.InterpolationValues
                   .Connect()
                   .Transform(x => (CalibrationInterpolatedItem)x)
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Bind(out this.interpolationItems)
                   .Subscribe();

            }

        }

    }
}
