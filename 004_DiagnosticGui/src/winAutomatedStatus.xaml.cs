/*
 * Displays the progress of an automated command-line sequence in a WPF window. It shows the
 * command, source and results text, a row of ellipse indicators coloured by each state's status, a
 * one-second elapsed-time clock, a status line and the first reported error. Callers run
 * ConfigureProperties first, because it creates the timer that ResetSequenceAndAllIndicators stops
 * and restarts. They then move each state through in-process and valid, skipped or invalid. A
 * failed state sets StateFailed and shows an acknowledge button whose click sets
 * ErrorAcknowledged. DoReset clears everything, discards the timer and hides the window so it can
 * be configured again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using Diagnostic.Common.Constants;

namespace DiagnosticGui
{
    public partial class winAutomatedStatus : Window
    {
        string Command = "";
        string Source = "";
        string Results = "";
        CommandLineCommand CommandMode;
        /// <summary>
        /// Reference point for the elapsed clock; it is set again by ResetSequenceAndAllIndicators
        /// and DoReset.
        /// </summary>
        DateTime StartedAt = DateTime.Now;
        /// <summary>
        /// Created once by ConfigureProperties and set to null by DoReset, so ConfigureProperties
        /// must run again after every DoReset.
        /// </summary>
        DispatcherTimer ElapsedTimer;
        /// <summary>
        /// Set true only by the acknowledge button and cleared only by DoReset.
        /// </summary>
        public bool ErrorAcknowledged { get; private set; }
        /// <summary>
        /// Set by FinishThisStateInvalid and cleared by ResetSequenceAndAllIndicators and DoReset.
        /// </summary>
        public bool StateFailed { get; private set; }
        /// <summary>
        /// Each reset assigns a new list rather than clearing this one, so a reference a caller
        /// took earlier keeps the old entries.
        /// </summary>
        public List<string> Errors = new List<string>();
        /// <summary>
        /// Stays empty until ResetSequenceAndAllIndicators fills it; while it is empty,
        /// GetUpperBound(0) is -1, so SetControlColor logs and skips every state.
        /// </summary>
        Ellipse[] Indicators = new Ellipse[0];

        public winAutomatedStatus()
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            InitializeComponent();
        }

        public void ConfigureProperties(string sCommand, string sSource, string sResults, CommandLineCommand eCommandMode)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                Command = sCommand;
                Source = sSource;
                Results = sResults;
                CommandMode = eCommandMode;
                textBlockCommand.Text = Command;
                textBlockSource.Text = Source;
                textBlockResults.Text = Results;
                // An empty status clears the status line and still writes a log entry.
                SetStatus(strFunction, "");
                textBlockError.Text = "";
                label_Error.Content = "";
                Errors = new List<string>();
                buttonACKError.Visibility = Visibility.Hidden;

                // One time initialization of Elapsed Timer
                if (ElapsedTimer == null)
                {
                    ElapsedTimer = new DispatcherTimer();
                    ElapsedTimer.Tick += ElapsedTimer_Tick;
                    // The arguments are days, hours, minutes, seconds and milliseconds, so the
                    // interval is one second.
                    ElapsedTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                }
                else
                { ElapsedTimer.Start(); }
            }

            catch (Exception Ex)
            {
                string strError = "Unable to Initialize Automation Status Window";
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, strError, Ex, true);
            }
        }

        /// <summary>
        /// Hides the window rather than closing it, so the same instance can be reused after a new
        /// ConfigureProperties call.
        /// </summary>
        public void DoReset()
        {
            Command = "";
            Source = "";
            Results = "";
            CommandMode = CommandLineCommand.UNKNOWN;

            if (ElapsedTimer != null)
            {
                ElapsedTimer.Stop();
            }

            ElapsedTimer = null;
            StartedAt = DateTime.Now;
            buttonACKError.Visibility = Visibility.Hidden;
            // Copies label_Error's background, which this class never changes, to undo the
            // LightPink that FinishThisStateInvalid sets.
            labelErrorL.Background = label_Error.Background;
            StateFailed = false;
            ErrorAcknowledged = false;
            Errors = new List<string>();

            Hide();
        }

        /// <summary>
        /// Recomputes the time since StartedAt on every tick. For example, 1 h 2 min 3.4 s is shown
        /// as "00:01:02:03.4".
        /// </summary>
        public void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                DateTime dtNow = DateTime.Now;
                TimeSpan tsElapsed = new TimeSpan(0);

                // When the clock is not past StartedAt, for example right after a reset, the
                // elapsed text is blanked instead.
                if (dtNow > StartedAt)
                {
                    tsElapsed = dtNow.Subtract(StartedAt);
                    textBlockElapsed.Text = tsElapsed.ToString(@"dd\:hh\:mm\:ss\.F");
                }
                else
                {
                    textBlockElapsed.Text = "";
                }
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Error in Elapsed Timer", Ex);
            }
        }

        /// <summary>
        /// Colours the state's indicator and logs the change. The message is built before the try
        /// block so the catch block can report it.
        /// </summary>
        void UpdateStateStatus(CommandLineState StateToUpdate, CommandLineStateStatus NewStatus)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            System.Text.StringBuilder message = new System.Text.StringBuilder("State " + StateToUpdate.ToString() + ": " + NewStatus.ToString());

            try
            {
                SetControlColor(StateToUpdate, NewStatus);
                Diagnostic.Common.Logging.LogFile.LogInfo(strFunction, message.ToString());
            }
            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Update: " + message.ToString(), Ex);
            }
        }

        public void FinishThisStateValid(CommandLineState StateToUpdate)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                UpdateStateStatus(StateToUpdate, CommandLineStateStatus.VALID);
            }
            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Finish State Valid: " + StateToUpdate.ToString(), Ex);
            }
        }

        /// <summary>
        /// Turns the indicator yellow, shows the state name as the current step, then calls
        /// clsConfig.Wait(1) before returning.
        /// </summary>
        public void SetThisStateInProcess(CommandLineState StateToUpdate)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                UpdateStateStatus(StateToUpdate, CommandLineStateStatus.PROCESSING);
                textBlockStep.Text = StateToUpdate.ToString();
                Diagnostic.Common.clsConfig.Wait(1);
            }
            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Set State InProcess: " + StateToUpdate.ToString(), Ex);
            }
        }

        public void FinishThisStateSkipped(CommandLineState StateToUpdate)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                UpdateStateStatus(StateToUpdate, CommandLineStateStatus.SKIPPED);
            }
            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Finish State Skipped: " + StateToUpdate.ToString(), Ex);
            }
        }

        /// <summary>
        /// Marks a state red and raises the failure flags. The message goes into Errors but not
        /// into the error text box, which only SetError fills.
        /// </summary>
        public void FinishThisStateInvalid(CommandLineState StateToUpdate)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                UpdateStateStatus(StateToUpdate, CommandLineStateStatus.ERROR);
                // The acknowledge button stays visible until DoReset; clicking it does not hide
                // it.
                buttonACKError.Visibility = Visibility.Visible;
                System.Windows.Media.SolidColorBrush br = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);
                labelErrorL.Background = br;
                StateFailed = true;
                System.Text.StringBuilder errors = new System.Text.StringBuilder("State " + StateToUpdate.ToString() + " failed, cannot continue.");

                Diagnostic.Common.Logging.LogFile.LogInfo(errors.ToString());
                Errors.Add(errors.ToString());
            }
            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Finish State Invalid: " + StateToUpdate.ToString(), Ex);
            }
        }


        /// <summary>
        /// Stops the timer before the try block, so the timer must already exist from
        /// ConfigureProperties.
        /// </summary>
        public void ResetSequenceAndAllIndicators()
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ElapsedTimer.Stop();

            try
            {
                // The array position matches the state's integer value, so states 0 to 13 map to
                // ellipse0 to ellipse13; any higher value is logged and skipped by
                // SetControlColor.
                Indicators = new System.Windows.Shapes.Ellipse[] {ellipse0, ellipse1, ellipse2, ellipse3, ellipse4,
                                                                  ellipse5, ellipse6, ellipse7, ellipse8, ellipse9,
                                                                  ellipse10, ellipse11, ellipse12, ellipse13
                };

                // Each enum value is read as an int, and its numeric string is parsed back into
                // the enum, so that every state can be painted gray.
                foreach (int st in Enum.GetValues(typeof(CommandLineState)))
                {
                    Enum.TryParse(st.ToString(), out CommandLineState state);
                    SetControlColor(state, CommandLineStateStatus.SKIPPED);
                }

                StateFailed = false;
                SetStatus(strFunction, "");
                textBlockError.Text = "";
                label_Error.Content = "";
                Errors = new List<string>();
                // The first state is shown in process before StartedAt is reset, so the clock
                // starts after this call's wait.
                SetThisStateInProcess(CommandLineState.DISPLAY_VERIFY_INIT_PROCESS_PROMPT);
                StartedAt = DateTime.Now;
                ElapsedTimer.Start();
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Reset Sequence and All Indicators", Ex);
            }
        }

        /// <summary>
        /// Any status not matched below keeps the default blue brush.
        /// </summary>
        void SetControlColor(CommandLineState eState, CommandLineStateStatus eStatus)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);

                switch (eStatus)
                {
                    case CommandLineStateStatus.PROCESSING:
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                        break;
                    case CommandLineStateStatus.ERROR:
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        break;
                    case CommandLineStateStatus.PENDING:
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        break;
                    case CommandLineStateStatus.SKIPPED:
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                        break;
                    case CommandLineStateStatus.VALID:
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LimeGreen);
                        break;
                }

                // The bounds check compares the state value with the last index. With 14
                // indicators the upper bound is 13, so state 14 only produces a log line.
                if ((int)eState <= Indicators.GetUpperBound(0))
                {
                    Indicators[(int)eState].Fill = brush;
                    // Requests a re-render of the window after the fill changes.
                    InvalidateVisual();
                }
                else
                {
                    Diagnostic.Common.Logging.LogFile.LogInfo(strFunction, "Skipping .. Set State '" + eState.ToString() + "' to '" + eStatus.ToString() + "'");
                }
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to Set State '" + eState.ToString() + "' Indicator Color for '" + eStatus.ToString() + "'", Ex);
            }
        }

        /// <summary>
        /// Always logs the status, but assigns the text only when it differs from what is already
        /// shown.
        /// </summary>
        public void SetStatus(string Function, string Status)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                Diagnostic.Common.Logging.LogFile.LogInfo(Function, Status);

                if (textBlockStatus.Text.CompareTo(Status) != 0)
                { textBlockStatus.Text = Status; }
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(Function + ":" + strFunction, "Unable to Set Status: " + Status, Ex);
            }
        }

        /// <summary>
        /// Every error is appended to Errors and logged, but only the first is shown until the
        /// error text is cleared by ConfigureProperties or ResetSequenceAndAllIndicators. For
        /// example, after "A" is shown, a later "B" is still added to Errors but only logged as
        /// ignored.
        /// </summary>
        public void SetError(string Function, string Error)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                Errors.Add(Error);
                Diagnostic.Common.Logging.LogFile.LogErrorNoException(Function, Error);

                if (textBlockError.Text.Length == 0)
                {
                    if (textBlockError.Text.ToString().CompareTo(Error) != 0)
                    { textBlockError.Text = Error; }
                    // An empty Error leaves the box empty and clears the "Error:" label.
                    if (textBlockError.Text.Length > 0)
                    { label_Error.Content = "Error:"; }
                    else if (label_Error.Content.ToString().Length > 0)
                    { label_Error.Content = ""; }
                }
                else
                {
                    Diagnostic.Common.Logging.LogFile.LogInfo(strFunction, "Attempt to overwrite Previous Error '" + textBlockError.Text.ToString() + "' with New Error: '" + Error + "', ignored but logged..");
                }
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(Function, "Unable to Add Error: " + Error, Ex);
            }
        }

        #region Window Close Button

        /// <summary>
        /// Win32 calls that read and write a window's style bits.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// GWL_STYLE selects the window style, and WS_SYSMENU is the title-bar system menu bit;
        /// clearing that bit removes the close button.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Runs on Loaded, when the native window handle is available. It clears WS_SYSMENU from
        /// the current style and keeps the other style bits.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            string strFunction = System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            }

            catch (Exception Ex)
            {
                Diagnostic.Common.Logging.LogFile.LogError(strFunction, "Unable to remove Window.Close() button", Ex);
            }
        }

        #endregion

        /// <summary>
        /// Only records the acknowledgement; StateFailed and the error display stay as they are.
        /// </summary>
        private void buttonACKError_Click(object sender, RoutedEventArgs e)
        {
            ErrorAcknowledged = true;
        }
    }
}
