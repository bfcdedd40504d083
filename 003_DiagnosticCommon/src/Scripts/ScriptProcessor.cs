/*
 * Runs one line of a small terminal script against device attributes. ProcessInput strips spaces
 * outside quotes on a worker task, optionally evaluates an inline if/else, and passes the
 * remaining statement to ProcessOperations. That method splits the statement with the OPERATIONS
 * pattern and dispatches on its symbol through operationsMap to the assign, read, repeated-read,
 * math or command handler. The handlers go through ExecuteReadData and ExecuteWriteData, which
 * call the data service, log the outcome, set LastOperationResult and raise UpdateEventHandler
 * before and after the access. currentInput is set per call and shared with the handlers for
 * logging; Stop cancels the token and clears IsActive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;
using Diagnostic.Common.Events.Args;
using Diagnostic.Common.Handler;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Scripts.Abstract;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.Util;
using Diagnostic.Common.Util.Abstract;

namespace Diagnostic.Common.Scripts
{
    public class ScriptProcessor : IScriptProcessor<string>, IActivityNotifier, IScriptResultNotifier
    {
        #region Consts

        /// <summary>
        /// Groups: 1 attribute, 2 optional "(n)" instance, 3 operator symbol, 4 first term, 5
        /// second term, 6 math operator, 7 numeric value. The "aA-zZ" ranges span 'A' through 'z',
        /// so they also admit '[', '\\', ']', '^', '_' and '`'. The first term takes a '-' unless a
        /// number alone follows it, so "X=X-2" is the math form and "X=-2" or "X=\"A-1\"" a value.
        /// </summary>
        private const string OPERATIONS = @"([aA-zZ0-9 ]+)(\([0-9]+\))?([=!:?])(-?(?:[aA-zZ0-9\. _"",]|-(?![0-9\. ]+$))+)?([aA-zZ0-9 ]+)?([+\-\/* ]+)?([0-9\. ]+)?";
        /// <summary>
        /// Inline conditional: group 1 is any run of letters standing for the keyword, 3 the left
        /// operand, 4 the comparison, 5 a right operand of digits only, and 6 the body. For
        /// 'if(fmABElect0==0)MACID=4elseMACID=5', group 3 is fmABElect0, 4 is '==', 5 is 0 and 6 is
        /// 'MACID=4elseMACID=5'; the body stops at the first character outside the letter range,
        /// digits, '=', '?' and '!'.
        /// </summary>
        private const string IF_INLINE = @"([aA-zZ]+)([ ]+)?\(([aA-zZ0-9 ]+)([=!?]+)([0-9 ]+)\)([aA-zZ0-9?!=]+)";
        /// <summary>
        /// The first group is greedy, so when the body holds more than one 'else' the split falls
        /// at the last one.
        /// </summary>
        private const string IF_ELSE_BODY = @"([aA-zZ0-9=?!]+)(else)([aA-zZ0-9=?!]+)";
        /// <summary>
        /// Used only after IF_ELSE_BODY fails to match, for a body with no else.
        /// </summary>
        private const string IF_BODY = @"([aA-zZ0-9=?!]+)";

        #endregion
        #region Fields

        /// <summary>
        /// Keys are the statement symbols; the four math symbols share OnMathOperation, which
        /// receives the symbol as its operation argument. Each handler takes five strings whose
        /// meaning depends on the handler, and ProcessOperations discards the returned string.
        /// </summary>
        private readonly IDictionary<string, Func<string, string, string, string, string, string>> operationsMap;

        protected readonly IDataService           DataService;
        protected readonly IUserMessageService    UserMessageService;
        private readonly   IAccessLevelService    accessLevelService;
        private readonly   IResourceUtil          resourceUtil;
        /// <summary>
        /// Replaced on each ProcessInput only when reportActivity is set; otherwise this class
        /// never assigns it, and the task then runs with CancellationToken.None.
        /// </summary>
        protected          CancellationTokenSource tokenSource;

        /// <summary>
        /// When false, ProcessInput creates no token source, and neither ProcessInput nor Stop
        /// raises ActivityHandler.
        /// </summary>
        private readonly bool reportActivity;

        /// <summary>
        /// Set at the start of each ProcessInput and read by the handlers on the worker task for
        /// their log lines; a new call overwrites it even while an earlier task is still running.
        /// </summary>
        private volatile string currentInput;

        #endregion
        #region Properties
        
        #region Event Handlers

        public EventHandler<ActivityArgs>              ActivityHandler         { get; set; }
        public EventHandler<ScriptProcessorEventArgs>  UpdateEventHandler      { get; set; }
        public EventHandler<ActivityProgressEventArgs> ActivityProgressHandler { get; set; }

        #endregion

        #region IActivityNotifier
        public  Action<IActivityNotifier> OnDisposeAction { get; set; }
        #endregion

        #region IScriptProcessor
        /// <summary>
        /// Set true by ProcessInput and false only by Stop; a finished task does not clear it.
        /// </summary>
        public bool IsActive { get; private set; }
        /// <summary>
        /// Timestamped text of the last read, write or rejected input, in the en-US general
        /// date/time format whatever the machine culture.
        /// </summary>
        public string LastOperationResult { get; set; }
        #endregion

        #endregion Properties

        #region Constructors

        public ScriptProcessor( IDataService      dataService,
                                IUserMessageService userMessageService,
                                IAccessLevelService accessLevelService,
                                IResourceUtil resourceUtil,
                                bool          reportActivity = true)
        {
            DataService           = dataService;
            UserMessageService    = userMessageService;
            this.accessLevelService = accessLevelService;
            this.resourceUtil       = resourceUtil;
            this.reportActivity     = reportActivity;

            operationsMap = new Dictionary<string, Func<string , string , string, string, string, string>>()
                            {
                                {"=", OnAssign },
                                {"?", OnRead },
                                {"!", OnWriteValues },
                                {"+", OnMathOperation },
                                {"-", OnMathOperation },
                                {"/", OnMathOperation },
                                {"*", OnMathOperation },
                                {":", OnExecuteCommand},
                            };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a task whose result tells whether the statement was recognized. A read or write
        /// the device rejects inside a handler is only logged, so the result is still true.
        /// </summary>
        public Task<bool> ProcessInput( string input)
        {
            if (reportActivity) tokenSource = new CancellationTokenSource();

            IsActive = true;
            currentInput = (string)input.Clone();
            // The token only keeps the task from starting if it is already cancelled; the body
            // never checks it, so Stop does not interrupt a statement already running.
            return Task.Factory.StartNew( () =>
            {
                if (reportActivity)    ActivityHandler?.Invoke(this, new ActivityArgs(true));

                LogFile.LogInfo("Entered text: " + input);

                bool success;
                // Spaces are removed outside quotes; a quoted string value keeps its own.
                var lines = string.Join("\"", input.Split('"').Select((part, index) => index % 2 == 0 ? part.Replace(" ", string.Empty) : part));
                // The match is not anchored, so a conditional anywhere in the line is used and any
                // text around it is ignored.
                var matchIfInline = Regex.Match(lines, IF_INLINE);

                if (!matchIfInline.Success)
                {
                    success = ProcessOperations(lines);
                }
                else
                {
                    var value1 = 0.0;
                    var value2 = 0.0;
                    bool result;
                    var body = string.Empty;
                    ProtocolMsgType type;
                    clsDataContainer tempDataContiner;

                    // A non-numeric operand is an attribute: its value is read from the device and
                    // used in the comparison. A failed read rejects the line.
                    if (!double.TryParse(matchIfInline.Groups[3].Value, out value1))
                    {
                        // Returning false here leaves the task at once, so the ActivityArgs(false)
                        // notification and the warning block below are skipped.
                        if (!DataService.ReadAttribute(matchIfInline.Groups[3].Value.Trim(), out tempDataContiner, out type)) return false;
                        value1 = tempDataContiner.GetFloat();
                    }
                    if (!double.TryParse(matchIfInline.Groups[5].Value, out value2))
                    {
                        if (!DataService.ReadAttribute(matchIfInline.Groups[5].Value.Trim(), out tempDataContiner, out type)) return false;
                        value2 = tempDataContiner.GetFloat();
                    }

                    // The comparison symbol from group 4, such as '==', is applied by DoOperation
                    // and its result converted to a bool, which picks the branch.
                    var value = Convert.ToBoolean(value1.DoOperation(value2, matchIfInline.Groups[4].Value));

                    body = matchIfInline.Groups[6].Value;
                    matchIfInline = Regex.Match(body, IF_ELSE_BODY);

                    if (matchIfInline.Success)
                    {
                        // For 'MACID=4elseMACID=5', a true condition runs 'MACID=4' and a false
                        // one runs 'MACID=5'.
                        body = value ? matchIfInline.Groups[1].Value : matchIfInline.Groups[3].Value;
                        success = ProcessOperations(body);
                    }
                    else
                    {
                        // A false condition with no else leaves success true, so the input is not
                        // reported as invalid.
                        matchIfInline = Regex.Match(body, IF_BODY);
                        // With no "else", the body runs only when the condition holds.
                        success = matchIfInline.Success && (!value || ProcessOperations(matchIfInline.Groups[1].Value));
                    }
                }

                if (reportActivity) ActivityHandler?.Invoke(this, new ActivityArgs(false));

                // The hint lines list the three accepted statement forms, and LastOperationResult
                // receives the rejected input with a timestamp.
                if (!success)
                {
                    LogFile.LogWarning("");
                    LogFile.LogWarning("=========================================================");
                    LogFile.LogWarning("Input Format Not Recognized: ");
                    LogFile.LogWarning("");
                    LogFile.LogWarning("Input: " + input);
                    LogFile.LogWarning("");
                    LogFile.LogWarning("Valid Statements:");
                    LogFile.LogWarning("Read Example ......: 'TableItems?'");
                    LogFile.LogWarning("Write Example .....: 'TableItems=12'");
                    LogFile.LogWarning("If Example ........: 'if (fmABElect0 == 0)MACID=4elseMACID=5'");

                    LastOperationResult = $"{DateTime.Now.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))} --> Input not valid: \"{input}\"";
                }
                return success;

            }, tokenSource?.Token ?? CancellationToken.None);
        }

        /// <summary>
        /// Clears IsActive and reports the end of activity at once, without waiting for the current
        /// task.
        /// </summary>
        public virtual void Stop()
        {
            tokenSource?.Cancel();

            IsActive = false;

            if (reportActivity) ActivityHandler?.Invoke(this, new ActivityArgs(false));
        }

        #endregion

        #region Private Methods

        #region Operation Functions

        /// <summary>
        /// Splits one statement with OPERATIONS. Without a math operator, the statement symbol
        /// chooses the handler and group 4 is passed; with one, the operator chooses it and groups
        /// 5 and 7 are passed. Returns true whenever the pattern matches, whatever the handler
        /// does.
        /// </summary>
        private bool ProcessOperations(string code)
        {
            var matchOperations = Regex.Match(code, OPERATIONS);
            if (matchOperations.Success)
            {
                var attribute = matchOperations.Groups[1].Value;
                var attributeParam = matchOperations.Groups[2].Value;
                var operation = matchOperations.Groups[3].Value;
                var term2 = matchOperations.Groups[5].Value;
                var op = matchOperations.Groups[6].Value;
                var value = matchOperations.Groups[7].Value;
                var term1 = matchOperations.Groups[4].Value;

                // 'TableItems?' goes to OnRead, and 'TableItems=12' goes to OnAssign with '12'. In
                // 'X=X-2' the lookahead stops group 4 at 'X', so '-' picks OnMathOperation with
                // group 5 empty and '2' as the value. 'script_delay_seconds:5' goes to
                // OnExecuteCommand, because '_' lies inside the A-z range.
                if (string.IsNullOrEmpty(op))
                    operationsMap[operation].Invoke(attribute, attributeParam, term1, op, value);
                else
                    operationsMap[op].Invoke(attribute, attributeParam, term2, op, value);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the value to the attribute after applying any '(n)' instance. A value starting
        /// with a quote has every quote removed, so '"A B"' is written as 'A B'.
        /// </summary>
        private string OnAssign(string attribute, string attributeParam, string value, string param1, string param2)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            var type = ProtocolMsgType.ERROR;
             
            if (!string.IsNullOrEmpty(attributeParam)) attribute = ChangeAttributeInstance(attribute, attributeParam);
            if (!string.IsNullOrEmpty(value) && value.StartsWith("\"")) value = value.Replace("\"", string.Empty);
                
            // The outcome is only logged and kept in LastOperationResult; the value text is
            // returned either way.
            ExecuteWriteData(methodName, currentInput, attribute, value, ref type);

            return value;
        }

        /// <summary>
        /// Reads the attribute after applying any '(n)' instance and returns its printed value, or
        /// null when ExecuteReadData returns null.
        /// </summary>
        private string OnRead(string attribute, string attributeParam, string param1, string param2, string param3)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            var type = ProtocolMsgType.ERROR;

            if (!string.IsNullOrEmpty(attributeParam)) attribute = ChangeAttributeInstance(attribute, attributeParam);

            var dataObject = ExecuteReadData(methodName, attribute, ref type);
            return dataObject?.PrintString(true);
        }

        /// <summary>
        /// Read-modify-write: the current value is read, combined with term2 through
        /// ExecuteDataOperation according to the field's data type, and the result is written back.
        /// For 'X=X-2', X is read, '-' and '2' are applied, and the result goes back to X; term1
        /// receives group 5, which is empty in that case. Returns the written text, or empty when
        /// the read gives null.
        /// </summary>
        private string OnMathOperation(string attribute, string attributeParam, string term1, string operation, string term2)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            var type = ProtocolMsgType.ERROR;
            clsDataContainer value;
            DataField dataField;
            string ret;

            if (!string.IsNullOrEmpty(attributeParam)) attribute = ChangeAttributeInstance(attribute, attributeParam);
            // dataField supplies the data type that ExecuteDataOperation switches on.
            DataService.Database.GetDatafieldByName(attribute, out dataField);

            var dataObject = ExecuteReadData(methodName, attribute, ref type);
            if (dataObject != null)
            {
                value = dataObject;
                ret = ExecuteDataOperation(operation, term2, dataField, value);
                ExecuteWriteData(methodName, currentInput, attribute, ret, ref type);
                return ret;
            }

            return string.Empty;
        }

        /// <summary>
        /// The statement's attribute part is the command name and group 4 is the parameter. Names
        /// are matched case-sensitively, and every command returns an empty string.
        /// </summary>
        private string OnExecuteCommand(string commandName, string attributeParam, string parameter, string arg3, string arg4)
        {
            switch (commandName)
            {
                case "script_delay_seconds":
                    if (double.TryParse(parameter, out var seconds))
                    {
                        LogFile.LogInfo("Script Delayed by Script Delay Seconds Command");
                        // One-second waits block the worker task while currentDelay < seconds, so
                        // 2.5 gives three waits, logging 2.5, 1.5 and 0.5 remaining, and zero or a
                        // negative value gives none.
                        for (int currentDelay = 0; currentDelay < seconds; currentDelay++)
                        {
                            Task.Delay(TimeSpan.FromSeconds(1)).GetAwaiter().GetResult();
                            LogFile.LogInfo($"Script Delay Remaining: {(seconds - currentDelay)}");
                        }
                        LogFile.LogInfo("Script Resumed After Delay..");
                    }
                    else
                    {
                        //Show warning message.
                        LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, "Invalid parameter!");
                    }
                    break;

                case "script_pause":
                    LogFile.LogInfo("Script Paused by Script Pause Command");
                    // Hands the parameter text to the user message service; the script continues
                    // once that call returns.
                    UserMessageService.ShowTerminalScriptPause(parameter);
                    LogFile.LogInfo("Script Resumed After Pause..");
                    break;
                default:
                    //Show warning message.
                    LogFile.LogWarning(MethodBase.GetCurrentMethod().Name, "Command unrecognized!");
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the attribute term1 times, or until a read returns null, then logs each value and
        /// their minimum, maximum and average. A term1 that is not an integer, or is zero or
        /// negative, means no reads and no summary. For 'X!3' with readings 2, 4 and 9, the log
        /// shows min 2, max 9 and average 5.
        /// </summary>
        private string OnWriteValues(string attribute, string attributeParam, string term1, string operation, string term2)
        {
            var values = new List<clsDataContainer>();
            var methodName = MethodBase.GetCurrentMethod().Name;
            var type = ProtocolMsgType.ERROR;
            if (!string.IsNullOrEmpty(attributeParam)) attribute = ChangeAttributeInstance(attribute, attributeParam);

            if (int.TryParse(term1, out var times))
            {
                for (int i = 0; i < times; i++)
                {
                    var dataObject = ExecuteReadData(methodName, attribute, ref type);
                    if (dataObject == null) break;
                    else values.Add(dataObject);
                }
            }

            if (values.Count > 0)
            {
                var avg = 0.0f;
                // Starting at the opposite extremes lets the first reading set both bounds.
                var max = float.MinValue;
                var min = float.MaxValue;
                foreach (var item in values)
                {
                    avg += item.GetFloat();
                    if (max < item.GetFloat()) max = item.GetFloat();
                    if (min > item.GetFloat()) min = item.GetFloat();
                    LogFile.LogInfo(methodName, item.GetFloat().ToString());
                }
                // values.Count is at least one here, so the division is defined.
                avg /= values.Count;

                LogFile.LogInfo(methodName, "=========================================================");
                LogFile.LogInfo(methodName, $"Result min:{min}, max:{max}, average:{avg}");
                LogFile.LogInfo(methodName, "=========================================================");
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns an attribute and its '(n)' text into an instance-specific name. For a known
        /// attribute, the first digit run is replaced by n, or n is appended when there is none, so
        /// 'Axis1Pos(2)' gives 'Axis2Pos' and 'Temp(3)' gives 'Temp3'. Otherwise, the first
        /// database key starting with the name supplies class and attribute IDs for a lookup by
        /// instance n. If neither works, the text 'Invalid Attribute Param' is returned and used as
        /// the name.
        /// </summary>
        private string ChangeAttributeInstance(string attribute, string attributeParam)
        {
            var matchInt = Regex.Match(attributeParam, @"[0-9]+");
            if (DataService.Database.GetDatafieldByName(attribute, out DataField dataField) &&
                matchInt.Success &&
                int.TryParse(matchInt.Value, out int instance)) {
                //Check if the localName contains a number
                var matchString = Regex.Match(attribute, @"[0-9]+");
                var attrString = string.Empty;
                // string.Replace swaps every occurrence of that digit run, so 'A1B1(2)' becomes
                // 'A2B2'; the new name is not looked up.
                if (matchString.Success) {
                    //If the localName has a number, replace it
                    attrString = attribute.Replace(matchString.Value, matchInt.Value);
                }
                else {
                    //If it doesn't, add the parameter to the name
                    attrString = $"{attribute}{instance}";
                }
                return attrString;
            }
            else
            {
                //Search for an attribute with the base name exactly and an instance parameter.
                var temp = DataService.Database.dbMain.FirstOrDefault(x => x.Key.StartsWith(attribute, StringComparison.CurrentCultureIgnoreCase));
                // Matching is by key prefix, ignoring case, so 'Temp' can match a key such as
                // 'Temperature'. The cast to byte keeps only the low byte, so an instance of 256
                // becomes 0.
                if (temp.Value != null && matchInt.Success && int.TryParse(matchInt.Value, out instance))
                {
                    var newClassIDList = new clsIDList(temp.Value.cIDList.ClassID, (byte)instance, temp.Value.cIDList.AttributeID);
                    // Returns the stored name when a field has that class, instance and attribute;
                    // otherwise returns the ID list's text form.
                    if (DataService.Database.GetDatafieldByCIA(newClassIDList, out dataField))
                        return dataField.strNameOriginal;
                    else
                        return newClassIDList.ToString();
                }
            }

            return "Invalid Attribute Param";
        }


        #endregion

        #region Read Write Functions

        /// <summary>
        /// Parses term2 as the field's numeric type using the current culture, applies the
        /// operation through DoOperation, and returns the result as text; for strings, term2 is
        /// appended whatever the operation. An empty or non-numeric term2 throws FormatException,
        /// and one outside the type's range throws OverflowException. Other data types throw
        /// InvalidOperationException. None of these is caught by this class, so they fault the
        /// ProcessInput task.
        /// </summary>
        public string ExecuteDataOperation( string operation, string term2, DataField dataField, clsDataContainer dataContainer)
        {
            switch (dataField.eDataType)
            {
                case AttributeDataType.DATA_TYPE_UINT8:  return dataContainer.Uint8type.DoOperation  (byte.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_UINT16: return dataContainer.Uint16type.DoOperation (ushort.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_UINT32: return dataContainer.Uint32type.DoOperation (uint.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_UINT64: return dataContainer.Uint64type.DoOperation (ulong.Parse(term2), operation).ToString();

                case AttributeDataType.DATA_TYPE_INT8:  return dataContainer.Int8type.DoOperation   (sbyte.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_INT16: return dataContainer.Int16type.DoOperation  (short.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_INT32: return dataContainer.Int32type.DoOperation  (int.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_INT64: return dataContainer.Int64type.DoOperation  (long.Parse(term2), operation).ToString();

                case AttributeDataType.DATA_TYPE_F32: return dataContainer.F32type.DoOperation  (float.Parse(term2), operation).ToString();
                case AttributeDataType.DATA_TYPE_F64: return dataContainer.F64type.DoOperation  (double.Parse(term2), operation).ToString();

                case AttributeDataType.DATA_TYPE_STRING: return dataContainer.Stringtype + term2;

                default : throw new InvalidOperationException($"Operation '{operation}' not supported for data type {dataField.eDataType}");
            }
        }

        /// <summary>
        /// Raises UpdateEventHandler with only the method name, writes through the data service,
        /// then raises it again with the device type, serial number and log span. A response other
        /// than the acknowledgement is stored in type and logged as a warning. An exception is
        /// logged and swallowed, and LastOperationResult and the second event are then not updated.
        /// </summary>
        private void ExecuteWriteData(string Function, string input, string key, string value, ref ProtocolMsgType type)
        {
            try
            {
                UpdateEventHandler?.Invoke(sender: this, e: new ScriptProcessorEventArgs(Function, DeviceOperation.TERMINAL_WRITE));
                string resultString = string.Empty;
                var attribute = new DataField(key);

                LogFile.LogInfo(Function, "Entered text: " + input);

                // An empty payload and false are passed, and only WRITE_ACK counts as success.
                ProtocolMsgType responseType = (ProtocolMsgType)DataService.WriteAttribute(attribute, value, new byte[0], false);
                if (responseType== ProtocolMsgType.WRITE_ACK)
                {
                    resultString = "WRITE  of '" + key.Trim() + "',  Value: '" + value.Trim() + "' successful.";
                    LogFile.LogInfo("", true);
                    LogFile.LogInfo("Adding command '" + input + "' to Terminal Command Queue", true);
                    LogFile.LogInfo("", true);
                    LogFile.LogInfo("");
                    LogFile.LogInfo(resultString);
                    LogFile.LogInfo("");

                    // Looks the field up by the lowercased key and logs its string form after the
                    // write.
                    if (DataService.Database.GetDatafieldByName(key.ToLower(), out DataField df) && df != null)
                        LogFile.LogInfo("Read of '" + key + "' = " + df.ToString() + ";");
                }
                else
                {
                    type = responseType;
                    resultString = "Invalid response for '" + key + "': " + type;
                    LogFile.LogWarning(resultString);
                }

                LastOperationResult = $"{DateTime.Now.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))} --> {resultString}";
                UpdateEventHandler?.Invoke(sender: this, e: new ScriptProcessorEventArgs(Function, DeviceOperation.TERMINAL_WRITE, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength()));
            }
            catch (Exception e)
            {
                var temp = "Error writing " + key + ": " + value;
                LogFile.LogError(Function, temp, e);
            }
        }
        /// <summary>
        /// Follows the same event and logging pattern as ExecuteWriteData, for a read. After a
        /// failed read, ConfirmAllAttributesExist separates an unknown attribute, logged with its
        /// validation text, from a bad device response. The container is returned as ReadAttribute
        /// left it, and the callers here treat only null as failure. An exception gives null
        /// without updating LastOperationResult.
        /// </summary>
        private clsDataContainer ExecuteReadData(string function, string attribute, ref ProtocolMsgType type)
        {
            try
            {
                UpdateEventHandler?.Invoke(sender: this, e: new ScriptProcessorEventArgs(function, DeviceOperation.TERMINAL_READ));
                LogFile.LogInfo(function, "Entered text: " + currentInput);

                string resultString = string.Empty;
                if (!DataService.ReadAttribute(attribute, out clsDataContainer container, out type))
                {
                    if (!DataService.Database.ConfirmAllAttributesExist(new List<string>() { attribute }, false, out string validationResult))
                    {
                        resultString = $"{validationResult}: {type}";
                    }
                    else
                    {
                        resultString = "Invalid response for '" + attribute + "': " + type;
                    }
                    LogFile.LogWarning(resultString);
                }
                else
                {
                    resultString = "READ of '" + attribute + "', Value: '" + container.PrintString(true) + "' successful.";
                    LogFile.LogInfo("", true);
                    LogFile.LogInfo("Adding command '" + currentInput + "' to Terminal Command Queue", true);
                    LogFile.LogInfo("", true);
                    LogFile.LogInfo("");
                    LogFile.LogInfo(resultString);
                    LogFile.LogInfo("");

                    if (DataService.Database.GetDatafieldByName(attribute.ToLower(), out DataField df) && df != null)
                        LogFile.LogInfo("Read of '" + attribute + "' = " + container.PrintString(true) + ";");
                }

                LastOperationResult = $"{DateTime.Now.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))} --> {resultString}";
                UpdateEventHandler?.Invoke(sender: this, e: new ScriptProcessorEventArgs(function, DeviceOperation.TERMINAL_READ, clsGlobals.DeviceType, clsGlobals.DeviceSerialNumber, (long)clsGlobals.DeviceEventStartLogLocation, LogFile.LogFileCurrentLength()));

                return container;

            }
            catch (Exception e)
            {
                
                var temp = "Error reading " + attribute;
                LogFile.LogError(function, temp, e);
            }

            return null;
        }

        #endregion

        #endregion
    }
}
