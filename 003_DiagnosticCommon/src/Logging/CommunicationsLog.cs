/*
 * Collects communication statistics for one session and writes them to a results file. The
 * constructor zeroes every counter and marks the log open. While it is open, the Bump and Set
 * methods count reads, writes, timeouts, message IDs and per-type and per-state results, and each
 * call moves the end time forward. ErrorLog_CloseCommunicationsLog derives totals, rates and
 * averages from those counters and writes them to a file of description/value lines, optionally
 * opening that file afterwards. Every public method catches its own exceptions and logs them, so a
 * counting failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Services.Abstract;

using Prism.Services.Dialogs;

namespace Diagnostic.Common.Logging
{
    public class CommunicationsLog
    {
        public bool ErrorLog_bIsMainObject = false;
        /// <summary>
        /// Session results path, set by the constructor from clsConfig. It stays empty if that call
        /// throws, which is why the shell method checks its length before opening it.
        /// </summary>
        private string ErrorLog_stringCommunicationsLogSessionFileName = "";
        /// <summary>
        /// Gate for every counting method and for Close. It is true only between a successful
        /// constructor and the first Close; outside that window every counting call is silently
        /// ignored.
        /// </summary>
        public bool ErrorLog_boolCommunicationsLogOpen = false;

        // Results
        public string ErrorLog_sLoggingVersion, ErrorLog_sSourceCommsInfo, ErrorLog_sSourceVersion, ErrorLog_sSourceDescription;
        public DateTime ErrorLog_dtStart;
        public long ErrorLog_lTotalReadAttempts = 0;
        public long ErrorLog_lTotalReadSuccessful = 0;
        public long ErrorLog_lTotalWriteAttempts = 0;
        public long ErrorLog_lTotalWriteSuccessful = 0;
        public long ErrorLog_lTotalNoResponses = 0;
        public long ErrorLog_lStartRxId = 0;
        public long ErrorLog_lStartTxId = 0;
        public long ErrorLog_lEndRxId = 0;
        public long ErrorLog_lEndTxId = 0;
        /// <summary>
        /// Moved to DateTime.Now by every counting call while the log is open, so at Close it marks
        /// the last recorded activity rather than the moment Close is called.
        /// </summary>
        public DateTime ErrorLog_dtEnd;
        public TimeSpan ErrorLog_tsTotalDuration;
        public long ErrorLog_lTotalMessagesByTxID = 0;
        public long ErrorLog_lTotalMessagesByRxID = 0;
        public decimal ErrorLog_decAverageMessagesPerSecondRx = 0;
        public decimal ErrorLog_decAverageSuccessfulMessagesPerSecondRx = 0;
        public decimal ErrorLog_decReadFailureRate = 0;
        public decimal ErrorLog_decWriteFailureRate = 0;
        public long ErrorLog_lErrorReadTimeout = 0;
        public long ErrorLog_lErrorWriteTimeout = 0;
        public long ErrorLog_lErrorExceptionLogged = 0;

        /// <summary>
        /// Per-result counters, one slot per enum name, indexed by casting the enum value to int.
        /// Their lengths also decide how many TYPE_RESULT_ and STATE_RESULT_ lines the results file
        /// gets.
        /// </summary>
        public long[] ErrorLog_lProtoclMsgTypeResults = null;
        public long[] ErrorLog_lProtoclMsgStateResults = null;

        /// <summary>
        /// Row labels for the results file. ErrorLog_UpdateFile pairs them by position with its
        /// values array, so any new statistic needs a label here and a value there in the same
        /// position; both currently hold 26 entries.
        /// </summary>
        public List<string> lsDescriptions = new List<string>
                                             {
                                                 "Error Log Version", "COM Port/BaudRate", "Firmware Version", "Source Description",
                                                 "Start", "Finish", "Duration Seconds",
                                                 "Read Attempts", "Read Successful", "Write Attempts", "Write Successful", "No Response",
                                                 "Start Rx ID", "Start Tx ID", "End Rx ID", "End Tx ID",
                                                 "Total Messages Tx", "Total Messages Rx", "Average Messages Rx/Second", "Average Successful Messages Rx/Second",
                                                 "Read Failure Rate", "Write Failure Rate", "Read Timeouts", "Write Timeouts",
                                                 "Errors Logged", "Thread-Aware Errors Logged"
                                             };

        private readonly IUserMessageService clsMessages;
        /// <summary>
        /// The three strings are stored as-is and written as the first rows of the results file. If
        /// anything in the body throws, the error is logged and the object stays closed, so every
        /// later counting call does nothing.
        /// </summary>
        public CommunicationsLog(string sSourceVer, string sCommsInfo, string sSourceTag, IUserMessageService userService)
        {
            clsMessages = userService;
            string sFn = MethodBase.GetCurrentMethod().Name;

            try
            {
                // Resolved once per instance, so every update and shell call in this session uses
                // the same file.
                this.ErrorLog_stringCommunicationsLogSessionFileName = clsConfig.GetApplicationCommunicationsLogFilePath(true);

                this.ErrorLog_boolCommunicationsLogOpen = false;
                this.ErrorLog_sLoggingVersion = clsConfig.stringCommunicationsLogVersion;
                this.ErrorLog_sSourceVersion = sSourceVer;
                this.ErrorLog_sSourceCommsInfo = sCommsInfo;
                this.ErrorLog_sSourceDescription = sSourceTag;

                // Start and end begin equal; Close uses that equality to detect a session in which
                // nothing was ever recorded.
                this.ErrorLog_dtStart = DateTime.Now;
                this.ErrorLog_lTotalReadAttempts = 0;
                this.ErrorLog_lTotalReadSuccessful = 0;
                this.ErrorLog_lTotalWriteAttempts = 0;
                this.ErrorLog_lTotalWriteSuccessful = 0;
                this.ErrorLog_lTotalNoResponses = 0;
                this.ErrorLog_lStartRxId = 0;
                this.ErrorLog_lStartTxId = 0;
                this.ErrorLog_lEndRxId = 0;
                this.ErrorLog_lEndTxId = 0;
                this.ErrorLog_dtEnd = this.ErrorLog_dtStart;
                this.ErrorLog_tsTotalDuration = new TimeSpan(0);
                this.ErrorLog_lTotalMessagesByTxID = 0;
                this.ErrorLog_lTotalMessagesByRxID = 0;
                this.ErrorLog_decAverageMessagesPerSecondRx = 0;
                this.ErrorLog_decAverageSuccessfulMessagesPerSecondRx = 0;
                this.ErrorLog_decReadFailureRate = 0;
                this.ErrorLog_decWriteFailureRate = 0;
                this.ErrorLog_lErrorReadTimeout = 0;
                this.ErrorLog_lErrorWriteTimeout = 0;
                this.ErrorLog_lErrorExceptionLogged = 0;
                // This counter on clsConfig is written out as the "Thread-Aware Errors Logged"
                // row; resetting it here makes it count from this log's creation.
                clsConfig.longRecursionAndFileSystemSafeMessagesCount = 0;

                // Sized from the number of names in ProtocolMsgType, so BumpMessageTypeResults can
                // index it directly by the enum's integer value.
                this.ErrorLog_lProtoclMsgTypeResults = new long[Enum.GetNames(typeof(ProtocolMsgType)).Length];
                for (int i = 0; i < this.ErrorLog_lProtoclMsgTypeResults.GetUpperBound(0); i++)
                    this.ErrorLog_lProtoclMsgTypeResults[i] = 0;

                this.ErrorLog_lProtoclMsgStateResults = new long[Enum.GetNames(typeof(ProtocolMsgState)).Length];
                for (int i = 0; i < this.ErrorLog_lProtoclMsgStateResults.GetUpperBound(0); i++)
                    this.ErrorLog_lProtoclMsgStateResults[i] = 0;

                // Set last, so a failure anywhere above leaves the log closed.
                this.ErrorLog_boolCommunicationsLogOpen = true;
            }
            catch (Exception everything)
            {
                // The open flag is still false here, so the instance is inert rather than
                // half-counting.
                LogFile.LogError(sFn, "Error Initializing Communications Stats Logger", everything, false, false, false);
                return;
            }
        }

        /// <summary>
        /// Closes the log once, derives the summary figures, and writes them to the session file;
        /// boolDisplayResultsFile then opens that file.
        /// </summary>
        public void ErrorLog_CloseCommunicationsLog(bool boolDisplayResultsFile)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;

            try
            {
                // A second Close, or a Close after a failed constructor, returns here, so figures
                // are never recomputed or rewritten.
                if (!this.ErrorLog_boolCommunicationsLogOpen) return;

                // Cleared before any computing, so counting calls made during or after the write
                // are ignored.
                this.ErrorLog_boolCommunicationsLogOpen = false;

                // No counting call ever moved the end time, so the session is taken to end now
                // instead of reporting a zero duration.
                if (this.ErrorLog_dtEnd == this.ErrorLog_dtStart)
                    this.ErrorLog_dtEnd = DateTime.Now;

                // Message totals come from the ID span, not from counting. For example, Rx IDs 100
                // to 150 give 51; with no ID set (IDs start at 1) the total is 0.
                this.ErrorLog_lTotalMessagesByRxID = this.ErrorLog_lEndRxId - this.ErrorLog_lStartRxId + Math.Sign(this.ErrorLog_lStartRxId);
                this.ErrorLog_lTotalMessagesByTxID = this.ErrorLog_lEndTxId - this.ErrorLog_lStartTxId + Math.Sign(this.ErrorLog_lStartTxId);
                // Every Tx ID without a matching Rx ID counts as a missing response, and this
                // replaces whatever the field held. For example, 60 messages by Tx ID and 51 by Rx
                // ID give 9 no-responses.
                this.ErrorLog_lTotalNoResponses = this.ErrorLog_lTotalMessagesByTxID - this.ErrorLog_lTotalMessagesByRxID;

                // The rate is the percentage of attempts that did not succeed; the cast to decimal
                // keeps the fraction. For example, 200 attempts with 190 successes give (200 -
                // 190) / 200 * 100 = 5, written as "5.00%". With no attempts the rate is 0, which
                // avoids dividing by zero.
                if (this.ErrorLog_lTotalReadAttempts > 0)    this.ErrorLog_decReadFailureRate  = (((decimal)this.ErrorLog_lTotalReadAttempts - this.ErrorLog_lTotalReadSuccessful) / this.ErrorLog_lTotalReadAttempts) * 100;
                else                                         this.ErrorLog_decReadFailureRate  = 0;

                if (this.ErrorLog_lTotalWriteAttempts > 0) this.ErrorLog_decWriteFailureRate = (((decimal)this.ErrorLog_lTotalWriteAttempts - this.ErrorLog_lTotalWriteSuccessful) / this.ErrorLog_lTotalWriteAttempts) * 100;
                else                                         this.ErrorLog_decWriteFailureRate = 0;

                // Measured from the start to the last recorded activity, or to Close time when
                // nothing was recorded.
                this.ErrorLog_tsTotalDuration = this.ErrorLog_dtEnd.Subtract(this.ErrorLog_dtStart);
                // For example, 51 Rx messages over 10 seconds give 5.1 per second. The
                // "successful" rate adds write successes to read successes, so it covers both
                // directions.
                if (this.ErrorLog_tsTotalDuration.TotalSeconds > 0)
                {
                    this.ErrorLog_decAverageMessagesPerSecondRx = this.ErrorLog_lTotalMessagesByRxID / (decimal)this.ErrorLog_tsTotalDuration.TotalSeconds;
                    this.ErrorLog_decAverageSuccessfulMessagesPerSecondRx = ((decimal)this.ErrorLog_lTotalWriteSuccessful + this.ErrorLog_lTotalReadSuccessful) / (decimal)this.ErrorLog_tsTotalDuration.TotalSeconds;
                }
                else
                {
                    // With a zero duration, the raw totals stand in for the rates so no division
                    // by zero occurs.
                    this.ErrorLog_decAverageMessagesPerSecondRx = this.ErrorLog_lTotalMessagesByRxID;
                    this.ErrorLog_decAverageSuccessfulMessagesPerSecondRx = (decimal)this.ErrorLog_lTotalWriteSuccessful + this.ErrorLog_lTotalReadSuccessful;
                }
                // The file is written before it is opened, so the display shows this session's
                // final figures.
                ErrorLog_UpdateThisSessionResultsFile();
                if (boolDisplayResultsFile)
                    ErrorLog_ShellThisSessionResultsFile(true);
            }
            catch (Exception everything)
            {
                LogFile.LogError(sFn, "Error Closing Communications Stats Logger", everything, false, false, false);
                return;
            }
        }

        /// <summary>
        /// Opens the session file through clsConfig.ShellFile, but only when a path was resolved
        /// and clsConfig reports the file as valid; otherwise nothing happens.
        /// </summary>
        public void ErrorLog_ShellThisSessionResultsFile(bool boolOpen = true)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_stringCommunicationsLogSessionFileName.Length > 0 && clsConfig.IsFileValid(ErrorLog_stringCommunicationsLogSessionFileName))
                    clsConfig.ShellFile(ErrorLog_stringCommunicationsLogSessionFileName);
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Shelling Communications Stats Log File", everything, false, false, false); }
        }

        /// <summary>
        /// Writes the current figures to this session's file. Close calls it after computing the
        /// derived values; a direct call writes the fields as they stand, with derived ones left at
        /// their last computed values.
        /// </summary>
        public void ErrorLog_UpdateThisSessionResultsFile()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                ErrorLog_UpdateFile(this.ErrorLog_stringCommunicationsLogSessionFileName);
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating Communications Stats Log Session File", everything, false, false, false); }
        }

        /// <summary>
        /// Rewrites sFile from scratch as "label,value" lines: the fixed descriptions first, then
        /// one line per message type and one per message state. The loop only repeats when a write
        /// failure is retried; every other path leaves it through a break.
        /// </summary>
        private void ErrorLog_UpdateFile(string sFile)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            while (true)
            {
                // The order here must match lsDescriptions entry for entry, because values are
                // attached to labels purely by position.
                string[] values = new string[]
                                {
                                    this.ErrorLog_sLoggingVersion, this.ErrorLog_sSourceCommsInfo, this.ErrorLog_sSourceVersion, this.ErrorLog_sSourceDescription,
                                    this.ErrorLog_dtStart.ToString(), this.ErrorLog_dtEnd.ToString(), this.ErrorLog_tsTotalDuration.TotalSeconds.ToString(),
                                    this.ErrorLog_lTotalReadAttempts.ToString(), this.ErrorLog_lTotalReadSuccessful.ToString(),
                                    this.ErrorLog_lTotalWriteAttempts.ToString(), this.ErrorLog_lTotalWriteSuccessful.ToString(), this.ErrorLog_lTotalNoResponses.ToString(),
                                    this.ErrorLog_lStartRxId.ToString(), this.ErrorLog_lStartTxId.ToString(),
                                    this.ErrorLog_lEndRxId.ToString(), this.ErrorLog_lEndTxId.ToString(),
                                    this.ErrorLog_lTotalMessagesByTxID.ToString(), this.ErrorLog_lTotalMessagesByRxID.ToString(),
                                    this.ErrorLog_decAverageMessagesPerSecondRx.ToString("0.0"), this.ErrorLog_decAverageSuccessfulMessagesPerSecondRx.ToString("0.0"), 
                                    this.ErrorLog_decReadFailureRate.ToString("0.00") + "%", this.ErrorLog_decWriteFailureRate.ToString("0.00") + "%",
                                    this.ErrorLog_lErrorReadTimeout.ToString(), this.ErrorLog_lErrorWriteTimeout.ToString(),
                                    this.ErrorLog_lErrorExceptionLogged.ToString(), clsConfig.longRecursionAndFileSystemSafeMessagesCount.ToString()
                                };

                List<string> newUpdatedLines = new List<string>();
                try
                {
                    // Any existing file is copied to a unique backup name and then deleted. Each
                    // update therefore keeps the previous contents as a backup and writes a fresh
                    // file rather than appending.
                    if (clsConfig.IsFileValid(sFile))
                    {
                        string backupName = clsConfig.GetUniqueBackupFileName(sFile);
                        clsConfig.CopyFile(sFile, backupName, false);

                        // If the old file cannot be removed, the method gives up without writing,
                        // leaving only the backup copy.
                        if (!clsConfig.DeleteFile(sFile))
                        {
                            LogFile.LogWarning(sFn, "Unable to delete pre-existing comms log file, Cannot continue..", false, false);
                            break;
                        }
                    }

                    // Labels are laid out in a fixed order: descriptions, then TYPE_RESULT_ names,
                    // then STATE_RESULT_ names. The value appends below walk them in that same
                    // order.
                    newUpdatedLines.AddRange(lsDescriptions);
                    newUpdatedLines.AddRange(Enum.GetNames(typeof(ProtocolMsgType)).Select(s=> "Type_Result_".ToUpper() + s).ToList());
                    newUpdatedLines.AddRange(Enum.GetNames(typeof(ProtocolMsgState)).Select(s => "State_Result_".ToUpper() + s).ToList());

                    // Checks that the value array and the label list are the same length. On a
                    // mismatch the dialog is shown and nothing is written, and any existing file
                    // has already been backed up and deleted by this point.
                    if (values.GetUpperBound(0) != lsDescriptions.Count - 1)
                    {
                        MessageBox.Show("Update CommsLog Descriptions *and* Variables, Descriptions.Count != Variables.Count", "Developer Error: Update Descriptions *and* Variables", MessageBoxButton.OK, MessageBoxImage.Hand);
                        break; // Should NEVER have been out of sync, bug during development
                    }

                    // A single running index carries across all three loops, so the type counts
                    // land on the TYPE_RESULT_ lines and the state counts on the STATE_RESULT_
                    // lines. This relies on each result array having one slot per enum name.
                    int iIdx = -1;
                    foreach (string val in values)
                        newUpdatedLines[++iIdx] += (","+val);

                    foreach (long val in ErrorLog_lProtoclMsgTypeResults)
                        newUpdatedLines[++iIdx] += (","+val.ToString());

                    foreach (long val in ErrorLog_lProtoclMsgStateResults)
                        newUpdatedLines[++iIdx] += (","+val.ToString());

#pragma warning disable CA2000 // Dispose objects before losing scope
                    // The using block disposes the writer, which flushes the lines and releases
                    // the file before a later update or shell call opens it again.
                    using (StreamWriter clsFile = new StreamWriter(sFile))
                    {
                        foreach (string val in newUpdatedLines)
                            clsFile.WriteLine(val);
                    }
#pragma warning restore CA2000 // Dispose objects before losing scope
                }
                catch (Exception everything)
                {
                    // For this specific HResult, the user is asked whether to retry; a Yes
                    // restarts the loop, which rebuilds the values and tries again. Any other
                    // failure, or a No, is logged and the update is abandoned.
                    if ((everything.HResult == -2147024864) && (this.clsMessages.ShowFileInUseAndCannotAccessRetry_YesNo(sFile).Result == ButtonResult.Yes))
                        continue;
                    LogFile.LogError(sFn, "Unable to Udpate CommsLogging file '" + sFile + "'", everything, false, false, false);
                }

                // Reached after a successful write or a logged failure, and ends the retry loop.
                break;
            }
        }

        /// <summary>
        /// Each call adds one read attempt and records the time as the latest activity; it does
        /// nothing unless the log is open.
        /// </summary>
        public void BumpReadAttempts()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lTotalReadAttempts++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Counts one successful read; Close compares this against read attempts to get the read
        /// failure rate.
        /// </summary>
        public void BumpReadSuccess()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lTotalReadSuccessful++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        // ReSharper disable once UnusedParameter.Global
        public void BumpReadSuccess(string sCmd, string sName, byte[] baTx, byte[] baRx)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                // The command, name and byte arguments are not used; this overload only counts one
                // successful read.
                BumpReadSuccess();
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Counts one write attempt while the log is open; Close uses it as the denominator of the
        /// write failure rate.
        /// </summary>
        public void BumpWriteAttempts()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lTotalWriteAttempts++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Counts one successful write. Besides the write failure rate, Close also adds it into the
        /// successful-messages-per-second average.
        /// </summary>
        public void BumpWriteSuccess()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lTotalWriteSuccessful++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        // ReSharper disable once UnusedParameter.Global
        public void BumpWriteSuccess(string sCmd, string sName, byte[] baTx, byte[] baRx)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                // The extra arguments are ignored; this overload only counts one successful write.
                BumpWriteSuccess();
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Counts one read timeout; the value is reported as-is and not used in any derived figure.
        /// </summary>
        public void BumpErrorReadTimeout()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lErrorReadTimeout++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Counts one write timeout, reported as-is in the "Write Timeouts" row.
        /// </summary>
        public void BumpErrorWriteTimeout()
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lErrorWriteTimeout++;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Tracks the first and latest Tx message IDs; Close derives the Tx message total from
        /// their span. For example, IDs 100 to 150 give a start of 100 and an end of 150.
        /// </summary>
        public void SetTxMessageID(long lID)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lEndTxId = lID;
                    // Zero means no start recorded yet, so the first non-zero ID becomes the
                    // start. A zero ID leaves the start unset and the next call fills it.
                    if (this.ErrorLog_lStartTxId == 0)
                        this.ErrorLog_lStartTxId = lID;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Same tracking for received IDs; Close compares this span with the Tx span to count
        /// no-responses.
        /// </summary>
        public void SetRxMessageID(long lID)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    this.ErrorLog_lEndRxId = lID;
                    if (this.ErrorLog_lStartRxId == 0)
                        this.ErrorLog_lStartRxId = lID;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Adds one to the slot for eType; the enum's integer value is used directly as the array
        /// index.
        /// </summary>
        public void BumpMessageTypeResults(ProtocolMsgType eType)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    // A value outside the array's range throws IndexOutOfRangeException, which the
                    // catch logs; no count is recorded.
                    this.ErrorLog_lProtoclMsgTypeResults[(int)eType] += 1;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }

        /// <summary>
        /// Adds one to the slot for eState, indexed the same way as the message-type counts, and
        /// moves the end time forward.
        /// </summary>
        public void BumpMessageStateResults(ProtocolMsgState eState)
        {
            string sFn = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (this.ErrorLog_boolCommunicationsLogOpen)
                {
                    // An out-of-range state value throws here and is logged by the catch instead
                    // of being counted.
                    this.ErrorLog_lProtoclMsgStateResults[(int)eState] += 1;
                    this.ErrorLog_dtEnd = DateTime.Now;
                }
            }
            catch (Exception everything) { LogFile.LogError(sFn, "Error Updating CommsLog", everything, false, false, false); }
        }
    }
}
