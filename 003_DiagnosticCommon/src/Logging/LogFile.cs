using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

using Serilog;
using Serilog.Core;
using Serilog.Events;

using Diagnostic.Common.Constants;

namespace Diagnostic.Common.Logging
{
    /// <summary>
    /// The application log. Every entry is written through Serilog to the application log file
    /// (clsConfig.GetApplicationLogFilePath) and, unless it is kept off the screen, queued for the
    /// log panel, which drains the queue with ReturnAndClearConsoleList.
    /// Where an entry goes follows clsLogLevel: messages and errors go to file and screen.
    /// LogToScreen false keeps an entry in the file only. Notify, Display (and show for LogError)
    /// also put the message in front of the operator in a message box; the callers name this flag
    /// differently, and a box is shown when any of them is true.
    /// </summary>
    public static class LogFile
    {
        /// <summary>
        /// Longest text, in characters, that the log panel keeps before it trims to the last 5000.
        /// </summary>
        public const int MaxLength = 100000;

        /// <summary>
        /// While true, entries go to the log file only; nothing is queued for the log panel.
        /// Message boxes asked for by a caller are still shown.
        /// </summary>
        public static bool ForceLogFileOnly { get; set; } = false;

        /// <summary>
        /// While true, nothing is logged at all (file, screen or message box).
        /// </summary>
        public static bool ForceNoLogging { get; set; } = false;

        #region Private

        private static readonly clsLogLevel LogLevel = new clsLogLevel();

        private static readonly object ConsoleLock = new object();
        private static List<string> ConsoleList = new List<string>();

        private static readonly object LoggerLock = new object();
        private static Logger FileLogger;
        private static string FileLoggerPath = "";

        /// <summary>
        /// Set while this thread is inside a log call, so a log call made from within logging
        /// (for example by a failing sink) is counted instead of recursing.
        /// </summary>
        [ThreadStatic]
        private static bool InsideLogCall;

        private enum Severity
        {
            Debug,
            Info,
            Warning,
            Error
        }

        #endregion

        #region Log panel and file

        /// <summary>
        /// Returns the lines queued for the log panel since the last call and empties the queue,
        /// so each line is handed out once.
        /// </summary>
        public static string[] ReturnAndClearConsoleList()
        {
            lock (ConsoleLock)
            {
                string[] lines = ConsoleList.ToArray();
                ConsoleList = new List<string>();
                return lines;
            }
        }

        /// <summary>
        /// Current length in bytes of the application log file, which is the offset where the
        /// next entry will be written. 0 when the file does not exist yet.
        /// </summary>
        public static long LogFileCurrentLength()
        {
            try
            {
                string path = clsConfig.GetApplicationLogFilePath();
                if (!File.Exists(path))
                    return 0;

                // Opened beside the logger's own handle; the handle gives the size written so far.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    return stream.Length;
                }
            }
            catch (Exception)
            {
                clsConfig.longRecursionAndFileSystemSafeMessagesCount++;
                return 0;
            }
        }

        #endregion

        #region LogInfo

        public static void LogInfo(string Message)
        {
            Write(Severity.Info, LogInfoType.MESSAGE, "", new[] { Message }, null, true, false);
        }

        public static void LogInfo(string[] Messages)
        {
            Write(Severity.Info, LogInfoType.MESSAGE, "", Messages, null, true, false);
        }

        public static void LogInfo(string Message, bool LogToScreen, bool Notify = false)
        {
            Write(Severity.Info, LogInfoType.MESSAGE, "", new[] { Message }, null, LogToScreen, Notify);
        }

        public static void LogInfo(string CallingFunction, string Message, bool LogToScreen = true, bool Notify = false)
        {
            Write(Severity.Info, LogInfoType.MESSAGE, CallingFunction, new[] { Message }, null, LogToScreen, Notify);
        }

        public static void LogInfo(string CallingFunction, string[] Messages, bool LogToScreen = true, bool Notify = false)
        {
            Write(Severity.Info, LogInfoType.MESSAGE, CallingFunction, Messages, null, LogToScreen, Notify);
        }

        #endregion

        #region LogWarning

        public static void LogWarning(string Message)
        {
            Write(Severity.Warning, LogInfoType.MESSAGE, "", new[] { Message }, null, true, false);
        }

        public static void LogWarning(string Message, bool Notify, bool Display = false)
        {
            Write(Severity.Warning, LogInfoType.MESSAGE, "", new[] { Message }, null, true, Notify || Display);
        }

        public static void LogWarning(string CallingFunction, string Message, bool Notify = false, bool Display = false, bool LogToScreen = true)
        {
            Write(Severity.Warning, LogInfoType.MESSAGE, CallingFunction, new[] { Message }, null, LogToScreen, Notify || Display);
        }

        public static void LogWarning(string CallingFunction, string[] Messages, bool Notify = false, bool Display = false, bool LogToScreen = true)
        {
            Write(Severity.Warning, LogInfoType.MESSAGE, CallingFunction, Messages, null, LogToScreen, Notify || Display);
        }

        #endregion

        #region LogError

        /// <summary>
        /// An error without an exception.
        /// </summary>
        public static void LogErrorNoException(string CallingFunction, string Message, bool Notify = false, bool Display = false, bool LogToScreen = true)
        {
            Write(Severity.Error, LogInfoType.ERROR, CallingFunction, new[] { Message }, null, LogToScreen, Notify || Display);
        }

        public static void LogErrorNoException(string CallingFunction, string[] Messages, bool Notify = false, bool Display = false, bool LogToScreen = true)
        {
            Write(Severity.Error, LogInfoType.ERROR, CallingFunction, Messages, null, LogToScreen, Notify || Display);
        }

        /// <summary>
        /// An error with its exception; the file gets the full exception, the screen its message.
        /// ex may be null. exitApplication ends the program once the error is logged.
        /// </summary>
        public static void LogError(string CallingFunction, string Message, Exception ex = null, bool show = false, bool Notify = false, bool exitApplication = false)
        {
            Write(Severity.Error, LogInfoType.ERROR, CallingFunction, new[] { Message }, ex, true, show || Notify);

            if (exitApplication)
                ExitApplication();
        }

        #endregion

        #region Other entries

        /// <summary>
        /// A debug note: written to the file at debug level, to the debugger output and to the log
        /// panel.
        /// </summary>
        public static void ConsoleDebug(string CallingFunction, string Message)
        {
            System.Diagnostics.Debug.WriteLine(FormatLine(CallingFunction, Message));
            Write(Severity.Debug, LogInfoType.MESSAGE, CallingFunction, new[] { Message }, null, true, false);
        }

        /// <summary>
        /// Writes a framed block that records a saved state (for example where a diagnostic log
        /// export was written), so it can be found in the log.
        /// </summary>
        public static void LogSavedStateInformation(string State, string Information)
        {
            string frame = new string('=', 70);
            Write(Severity.Info, LogInfoType.MESSAGE, "", new[] { frame, State + ":", "    " + Information, frame }, null, true, false);
        }

        #endregion

        #region Writing

        private static string FormatLine(string CallingFunction, string Message)
        {
            if (string.IsNullOrEmpty(CallingFunction))
                return Message ?? "";
            return CallingFunction + ": " + (Message ?? "");
        }

        private static void Write(Severity severity, LogInfoType type, string CallingFunction, IEnumerable<string> Messages, Exception ex, bool LogToScreen, bool ShowMessageBox)
        {
            if (ForceNoLogging)
                return;

            if (InsideLogCall)
            {
                clsConfig.longRecursionAndFileSystemSafeMessagesCount++;
                return;
            }

            InsideLogCall = true;
            try
            {
                List<string> lines = (Messages ?? new string[0]).Select(m => FormatLine(CallingFunction, m)).ToList();
                if (lines.Count == 0)
                    lines.Add(FormatLine(CallingFunction, ""));

                LogInfoOutput output;
                switch (type)
                {
                    case LogInfoType.BYTES: output = LogLevel.eBytes; break;
                    case LogInfoType.ERROR: output = LogLevel.eErrors; break;
                    default: output = LogLevel.eMessages; break;
                }

                bool toFile = output == LogInfoOutput.FILE_ONLY || output == LogInfoOutput.BOTH_FILE_AND_SCREEN;
                bool toScreen = LogToScreen && !ForceLogFileOnly &&
                                (output == LogInfoOutput.SCREEN_ONLY || output == LogInfoOutput.BOTH_FILE_AND_SCREEN);

                if (toFile)
                    WriteToFile(severity, lines, ex);

                if (toScreen)
                    WriteToScreen(severity, lines, ex);

                if (ShowMessageBox)
                    ShowOperatorMessage(severity, lines, ex);
            }
            finally
            {
                InsideLogCall = false;
            }
        }

        private static void WriteToFile(Severity severity, List<string> lines, Exception ex)
        {
            try
            {
                Logger logger = GetFileLogger();
                LogEventLevel level;
                switch (severity)
                {
                    case Severity.Debug: level = LogEventLevel.Debug; break;
                    case Severity.Warning: level = LogEventLevel.Warning; break;
                    case Severity.Error: level = LogEventLevel.Error; break;
                    default: level = LogEventLevel.Information; break;
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    // The exception is attached to the last line of the entry.
                    logger.Write(level, i == lines.Count - 1 ? ex : null, "{LogText:l}", lines[i]);
                }
            }
            catch (Exception)
            {
                // The log file could not be written; the entry still reaches the screen.
                clsConfig.longRecursionAndFileSystemSafeMessagesCount++;
            }
        }

        /// <summary>
        /// One logger per log file path, created on first use. Each event is flushed as it is
        /// written, so the file length is always the offset of the next entry.
        /// </summary>
        private static Logger GetFileLogger()
        {
            string path = clsConfig.GetApplicationLogFilePath();
            lock (LoggerLock)
            {
                if (FileLogger == null || FileLoggerPath != path)
                {
                    FileLogger?.Dispose();
                    FileLogger = new LoggerConfiguration()
                        .MinimumLevel.Verbose()
                        .WriteTo.File(path,
                                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                      buffered: false)
                        .CreateLogger();
                    FileLoggerPath = path;
                }
                return FileLogger;
            }
        }

        private static void WriteToScreen(Severity severity, List<string> lines, Exception ex)
        {
            string prefix;
            switch (severity)
            {
                case Severity.Warning: prefix = "WARNING: "; break;
                case Severity.Error: prefix = "ERROR: "; break;
                case Severity.Debug: prefix = "DEBUG: "; break;
                default: prefix = ""; break;
            }

            string time = DateTime.Now.ToString("HH:mm:ss.fff") + " ";
            lock (ConsoleLock)
            {
                foreach (string line in lines)
                    ConsoleList.Add(time + prefix + line);

                if (ex != null)
                    ConsoleList.Add(time + prefix + "Exception: " + clsConfig.GetErrorString(ex));
            }
        }

        private static void ShowOperatorMessage(Severity severity, List<string> lines, Exception ex)
        {
            var text = new StringBuilder();
            foreach (string line in lines)
                text.AppendLine(line);
            if (ex != null)
                text.AppendLine().AppendLine(clsConfig.GetErrorString(ex));

            try
            {
                ShowMessageBox(text.ToString(), severity == Severity.Error, severity == Severity.Warning);
            }
            catch (Exception)
            {
                // No user interface to show it on; the entry is already in the log.
                clsConfig.longRecursionAndFileSystemSafeMessagesCount++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessageBox(string text, bool isError, bool isWarning)
        {
            MessageBoxImage image = isError ? MessageBoxImage.Error : (isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information);
            string caption = isError ? "Diagnostic GUI: Error" : (isWarning ? "Diagnostic GUI: Warning" : "Diagnostic GUI");
            MessageBox.Show(text, caption, MessageBoxButton.OK, image);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExitApplication()
        {
            lock (LoggerLock)
            {
                FileLogger?.Dispose();
                FileLogger = null;
            }

            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            else
                Environment.Exit(1);
        }

        #endregion
    }
}
