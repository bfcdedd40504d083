using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Controller.Abstract;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util.Abstract;
using DiagnosticGui.Service.Abstract;
using DiagnosticGui.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace DiagnosticGui.Controller
{
    /// <summary>
    /// Downloads the device data log into a CSV file in the data logging export folder. Each read
    /// of the DataLogData attribute returns one <see cref="LogEntryData"/> (sequence number and a
    /// 128-byte <see cref="DataLogFileRec"/>); reading goes on until a sequence number comes round
    /// again, a read fails or Cancel is called.
    /// </summary>
    public class DataLogTransferController : ITransferController<DataLogViewModel>
    {
        public const string DataLogAttribute = "DataLogData";

        /// <summary>
        /// DataValues holds this many samples, each with one value per <see cref="DataLogProperty"/>.
        /// </summary>
        public const int SamplesPerRecord = 20 / (int)DataLogProperty.DATA_LOG_PROPERTY_MAX;

        private readonly IApplicationService applicationService;
        private readonly IDataService dataService;
        private readonly IResourceUtil resourceUtil;
        private volatile bool cancelRequested;
        private bool isActive;

        public EventHandler<ActivityArgs> ActivityHandler { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }
        public Action<IActivityNotifier> OnDisposeAction { get; set; }

        public DataLogTransferController(IApplicationService applicationService, IDataService dataService, IResourceUtil resourceUtil)
        {
            this.applicationService = applicationService;
            this.dataService = dataService;
            this.resourceUtil = resourceUtil;
        }

        public Task Begin()
        {
            var function = MethodBase.GetCurrentMethod().Name;
            return Task.Factory.StartNew(() =>
            {
                if (isActive)
                {
                    LogFile.LogWarning(function, "Data Log Download is already active.");
                    return;
                }

                if (!dataService.IsConnected)
                {
                    LogFile.LogWarning(function, "Cannot Download Data Log, Device is not connected.");
                    return;
                }

                isActive = true;
                cancelRequested = false;
                ActivityHandler?.Invoke(this, new ActivityArgs(true, true));
                var file = Path.Combine(applicationService.DataLoggingFileDetails.ExportPath, "DataLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv");
                try
                {
                    var seen = new HashSet<uint>();
                    using (var writer = new StreamWriter(file))
                    {
                        writer.WriteLine(ColumnRow());
                        while (!cancelRequested)
                        {
                            if (!dataService.ReadAttribute(DataLogAttribute, out var dataContainer, out _) || dataContainer == null)
                            {
                                LogFile.LogWarning(function, "Unable to Read " + DataLogAttribute);
                                break;
                            }

                            if (dataContainer.Bytearray.Length < Marshal.SizeOf<LogEntryData>())
                            {
                                LogFile.LogWarning(function, $"{DataLogAttribute} holds {dataContainer.Bytearray.Length} bytes, a log entry needs {Marshal.SizeOf<LogEntryData>()}");
                                break;
                            }

                            var entry = resourceUtil.ConvertFromArray<LogEntryData>(dataContainer.Bytearray);
                            if (!seen.Add(entry.CurSeqNum))
                            {
                                break;
                            }

                            foreach (var row in EntryRows(entry, resourceUtil.ConvertFromArray<DataLogFileRec>(entry.LogData)))
                            {
                                writer.WriteLine(row);
                            }

                            applicationService.DataLoggingDetails.ELastEntry = entry.CurSeqNum.ToString();
                            ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs("Entry " + entry.CurSeqNum, 0, null));
                        }
                    }

                    LogFile.LogInfo(function, $"Data Log Download {(cancelRequested ? "Cancelled" : "Complete")}: {seen.Count} entries written to {file}");
                }
                catch (Exception ex)
                {
                    LogFile.LogError(function, "Error Downloading Data Log to " + file, ex);
                }

                isActive = false;
                ActivityHandler?.Invoke(this, new ActivityArgs(false));
            });
        }

        public Task Cancel()
        {
            cancelRequested = true;
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            throw new NotSupportedException();
        }

        public Task Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The CSV column row: sequence, date, record type, sample, then one column per
        /// <see cref="DataLogProperty"/>.
        /// </summary>
        public static string ColumnRow()
        {
            var properties = Enumerable.Range(0, (int)DataLogProperty.DATA_LOG_PROPERTY_MAX).Select(x => ((DataLogProperty)x).ToString());
            return "Sequence,Date,Type,Sample," + string.Join(",", properties);
        }

        /// <summary>
        /// One CSV row per sample of a data record; a date/time change record gives one row with
        /// its date and no values, and an empty record gives none.
        /// </summary>
        public static IEnumerable<string> EntryRows(LogEntryData entry, DataLogFileRec record)
        {
            var prefix = entry.CurSeqNum + "," + DateText(record.Hdr.CompressedDate) + "," + record.Hdr.RecType;
            switch (record.Hdr.RecType)
            {
                case DataLogRecType.DATA_LOG_REC_DATA:
                    for (var sample = 0; sample < SamplesPerRecord; sample++)
                    {
                        var values = record.DataValues.Skip(sample * (int)DataLogProperty.DATA_LOG_PROPERTY_MAX).Take((int)DataLogProperty.DATA_LOG_PROPERTY_MAX);
                        yield return prefix + "," + (sample + 1) + "," + string.Join(",", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                    }
                    break;
                case DataLogRecType.DATA_LOG_REC_DATE_TIME_CHG:
                    yield return prefix + ",";
                    break;
            }
        }

        /// <summary>
        /// The six date bytes are year since 2000, month, day, hour, minute and second; bytes that
        /// do not form a date are shown in hex.
        /// </summary>
        public static string DateText(byte[] compressedDate)
        {
            try
            {
                return new DateTime(2000 + compressedDate[0], compressedDate[1], compressedDate[2], compressedDate[3], compressedDate[4], compressedDate[5]).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (ArgumentOutOfRangeException)
            {
                return clsConfig.ByteArrayToHexForDisplay(compressedDate);
            }
        }
    }
}
