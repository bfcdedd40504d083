/*
 * Holds the data logging and export options for the settings section named DataLogging: recording
 * interval and period limits, which attributes to record or export, file prompts, waveform read
 * settings and the archive reload choice. The notifying properties go through Prism's SetProperty.
 * When the supplied data service also provides CSV attributes, the constructor binds its attribute
 * source into the read-only Attributes list on the UI thread. The finalizer releases that
 * subscription.
 */
using DiagnosticGui.ViewModels.Menu;
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Mvvm;
using Diagnostic.Common.Events;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Data.Abstract;
using DynamicData;
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Diagnostic.Common.Constants;

namespace DiagnosticGui.ViewModels.Details
{
    public class DataLoggingDetailsViewModel : BindableBase, IStoreValues
    {
        #region [Ignored Properties]
        /// <summary>
        /// The Ignore marks set the members in this region and the tag collections apart from the
        /// plain option properties further down.
        /// </summary>
        [Ignore]
        public string Section => "DataLogging";
        [Ignore]
        public bool IsActive { get => isActive; set => SetProperty(ref isActive, value); }
        /// <summary>
        /// Null when the data service is not an ICSVAttributeProvider, because the constructor then
        /// never binds it.
        /// </summary>
        [Ignore]
        public ReadOnlyObservableCollection<string> Attributes => attributes;
        /// <summary>
        /// Lists every ReloadArchiveSelection value in Enum.GetValues order, which sorts by
        /// underlying value.
        /// </summary>
        [Ignore]
        public ObservableCollection<ReloadArchiveSelection> ReloadOptions { get; } =
        new(Enum.GetValues(typeof(ReloadArchiveSelection)).Cast<ReloadArchiveSelection>());


        private bool isActive;
        private ReadOnlyObservableCollection<string> attributes;
        /// <summary>
        /// Subscription of the attribute pipeline, kept so the finalizer can dispose it. Null when
        /// no CSV provider was found.
        /// </summary>
        private readonly IDisposable attributesDisposable;
        #endregion

        #region [Collections]
        [Ignore]
        public ObservableCollection<string> ExportTags { get; } = new();
        [Ignore]
        public ObservableCollection<string> RecordTags { get; } = new();
        #endregion

        /// <summary>
        /// Limit values for RecordInterval and RecordPeriod. They are plain auto-properties, so
        /// changing them raises no notification, and nothing in this class clamps RecordInterval or
        /// RecordPeriod to them.
        /// </summary>
        public double RecordIntervalMinimum { get; set; } = 0.0001;
        public double RecordIntervalMaximum { get; set; } = 3600;
        public double RecordPeriodMinimum { get; set; } = 1;
        public double RecordPeriodMaximum { get; set; } = 36;
        public bool OpenAfterRecordingComplete { get => openAfterRecordingComplete; set => SetProperty(ref openAfterRecordingComplete, value); }
        public bool PromptForRecordingFilename { get => promptForRecordingFilename; set => SetProperty(ref promptForRecordingFilename, value); }
        public bool OpenAfterExport { get => openAfterExport; set => SetProperty(ref openAfterExport, value); }
        public bool PromptForExportFilename { get => promptForExportFilename; set => SetProperty(ref promptForExportFilename, value); }
        public bool ExportLegacyFormat { get => exportLegacyFormat; set => SetProperty(ref exportLegacyFormat, value); }
        public bool Average2Minutes { get => average2Minutes; set => SetProperty(ref average2Minutes, value); }
        public bool ShowCommunicationInfo { get => showCommunicationInfo; set => SetProperty(ref showCommunicationInfo, value); }
        /// <summary>
        /// Recording and export each use three independent flags. This class does not keep exactly
        /// one flag set; it starts with Selected on for recording and All on for export.
        /// </summary>
        public bool RecordSelectedAttributes
        {
            get => recordSelectedAttributes;
            set => SetProperty(ref recordSelectedAttributes, value);
        }
        public bool RecordTaggedAttributes
        {
            get => recordTaggedAttributes;
            set => SetProperty(ref recordTaggedAttributes, value);
        }
        public bool RecordAllAttributes
        {
            get => recordAllAttributes;
            set => SetProperty(ref recordAllAttributes, value);
        }
        public bool ExportSelectedAttributes
        {
            get => exportSelectedAttributes;
            set => SetProperty(ref exportSelectedAttributes, value);
        }
        public bool ExportTaggedAttributes
        {
            get => exportTaggedAttributes;
            set => SetProperty(ref exportTaggedAttributes, value);
        }
        public bool ExportAllAttributes
        {
            get => exportAllAttributes;
            set => SetProperty(ref exportAllAttributes, value);
        }
        public bool DataLogIsActive { get => dataLogIsActive; set => SetProperty(ref dataLogIsActive, value); }
        public double RecordInterval { get => recordInterval; set => SetProperty(ref recordInterval, value); }
        public uint CurrentRecord { get => currentRecord; set => SetProperty(ref currentRecord, value); }
        public double RecordPeriod { get => recordPeriod; set => SetProperty(ref recordPeriod, value); }
        public string RecordTag { get => recordTag; set => SetProperty(ref recordTag, value); }
        public string ExportTag { get => exportTag; set => SetProperty(ref exportTag, value); }
        public string E0Active { get => e0Active; set => SetProperty(ref e0Active, value); }
        public string E1Active { get => e1Active; set => SetProperty(ref e1Active, value); }
        public string ELastEntry { get => eLastEntry; set => SetProperty(ref eLastEntry, value); }
        public string WaveformAttribute { get => waveformAttribute; set => SetProperty(ref waveformAttribute, value); }
        /// <summary>
        /// Both counts are backed by fields that start at 1.
        /// </summary>
        public int WaveformSequenceCount { get => waveformWaveformSequenceCount; set => SetProperty(ref waveformWaveformSequenceCount, value); }
        public int WaveformSequenceReadCount { get => waveformWaveformReadCount; set => SetProperty(ref waveformWaveformReadCount, value); }
        public ReloadArchiveSelection ArchiveSelection { get => archiveSelection; set => SetProperty(ref archiveSelection, value); }

        private bool recordSelectedAttributes = true;
        private bool recordTaggedAttributes;
        private bool recordAllAttributes;
        private bool openAfterRecordingComplete;
        private bool promptForRecordingFilename;
        private bool exportSelectedAttributes;
        private bool exportTaggedAttributes;
        private bool exportAllAttributes = true;

        private double recordInterval;
        private uint currentRecord;
        private double recordPeriod;
        private bool openAfterExport;
        private bool promptForExportFilename;
        private bool exportLegacyFormat;
        private bool average2Minutes;
        private bool showCommunicationInfo;
        private bool dataLogIsActive;
        private string recordTag;
        private string exportTag;
        private string e0Active;
        private string e1Active;
        private string eLastEntry;
        /// <summary>
        /// nameof yields the plain text FlowDataElectrode1 at compile time, so this default stays
        /// in step if that member of WellKnownAttributes is renamed.
        /// </summary>
        private string waveformAttribute = nameof(WellKnownAttributes.FlowDataElectrode1);
        private int waveformWaveformSequenceCount = 1;
        private int waveformWaveformReadCount = 1;
        private ReloadArchiveSelection archiveSelection = ReloadArchiveSelection.ALL;

        public DataLoggingDetailsViewModel(IDataService dataService)
        {
            // Only a service that also implements ICSVAttributeProvider feeds the attribute list.
            // Any other service leaves attributes and attributesDisposable null.
            if (dataService is ICSVAttributeProvider csvAttributeProvider)
            {
                // Connect emits change sets from the source, and ObserveOn moves them to the UI
                // thread so the bound collection is only changed there. Bind mirrors the changes
                // into attributes, and DisposeMany disposes removed items that implement
                // IDisposable. Nothing flows until Subscribe is called.
                attributesDisposable = csvAttributeProvider.AllSource.
                    Connect().
                    ObserveOn(RxApp.MainThreadScheduler).
                    Bind(out attributes).
                    DisposeMany().
                    Subscribe();
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object. The null-conditional covers
        /// the case where no subscription was made.
        /// </summary>
        ~DataLoggingDetailsViewModel() => attributesDisposable?.Dispose();
    }
}
