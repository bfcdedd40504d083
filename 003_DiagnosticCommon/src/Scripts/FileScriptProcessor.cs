using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
using Prism.Events;

namespace Diagnostic.Common.Scripts
{
    /// <summary>
    /// Runs a script given as lines. Empty lines and lines starting (after any indent) with ";" or "//" are dropped; the rest
    /// is joined, stripped of spaces and carriage returns, and matched against the statement
    /// patterns. Matches run in source order. Names found in statementsMap have their own handlers;
    /// everything else goes to ScriptProcessor.ProcessInput.
    /// </summary>
    public class FileScriptProcessor : ScriptProcessor, IScriptProcessor<string[]>, IActivityNotifier
    {
        public bool IsActive { get; private set; }

		/// <summary>
        /// Script regex for IF/ELSE statements
        /// </summary>
        /// -----------------------------------------------------------------------------------
        /// <example>
        /// if (ts001=1)
        /// {
        ///     // Script to run in IF
        /// }
        /// else
        /// {
        ///     // Script to run when ELSE
        /// }
        /// </example>
        /// ------------------------------------------------------------------------------------
        private const string IF = @"([aA-zZ]+)([ ]+)?\(([aA-zZ0-9 ]+)([=]+)([0-9\. ]+)\)\n?{\n?([aA-zZ0-9\. \n()?!+\-\/*=:]+)\n?}\n?(else\n?{\n?([aA-zZ0-9\. \n()?!+\-\/*=:]+)\n?})?";

        /// <summary>
        /// Script regex for FOR LOOP Statements
        /// </summary>
        /// --------------------------------------------------------------------------------------
        /// <example>
        /// for (i=0:2)
        /// {
        ///     // Script to run in LOOP
        /// }
        /// </example>
        /// --------------------------------------------------------------------------------------
        private const string FOR = @"([aA-zZ]+)([ ]+)?\(([aA-zZ]+)=([0-9]+):([0-9]+)\)\n{\n([aA-zZ0-9\. \n()?!+\-\/*,=:]+)\n?}";

        /// <summary>
        /// Script regex for generic methods 
        /// </summary>
        /// ------------------------------------------------------------------------------------------
        /// <example>
        /// WriteTSL27();
        /// or
        /// ClearDTC(DTC649281);
        /// </example>
        /// -------------------------------------------------------------------------------------------
        private const string FUNCTIONS = @"([aA-zZ0-9]+)\(([aA-zZ0-9, ]+)?\)";

        /// <summary>
        /// Script regex for method name and params
        /// </summary>
        /// ------------------------------------------------------------------------------------
        /// <example>
        /// delay(10,s);
        /// exit();
        /// </example>
        /// ------------------------------------------------------------------------------------
        private const string FUNCTION_PARAMS = @"([aA-zZ0-9]+),?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?,?([aA-zZ0-9]+)?";

        /// <summary>
        /// Script regex to evaluate values
        /// </summary>
        /// --------------------------------------------------------------------------------
        /// <example>
        /// temp = 12;
        /// ts001 = 0;
        /// i=0;
        /// </example>
        /// --------------------------------------------------------------------------------
        private const string OPERATIONS = @"((?<![{}()])[aA-zZ0-9 ]+)([=!?:])([0-9\. ]+)?([aA-zZ0-9 ]+)?([+\-\/* ]+)?([0-9\. ]+)?";

        /// <summary>
		/// Statement Map for running statements. Currently supports methods, if/else statements, and loops
		/// </summary>
		private readonly IDictionary<string, Func<Match, bool>> statementsMap;

		/// <summary>
		/// Name of statement index
		/// </summary>
		const int STATEMENT_INDEX = 1;
		
		/// <summary>
		/// Constructor for FileScriptProcessor where it defines the data service + the basic statements to support: method/function, control flow, loops, etc.
		/// </summary>
		/// <param name="dataService"></param>
		/// <param name="userMessageService"></param>
		/// <param name="accessLevelService"></param>
		/// <param name="resourceUtil"></param>
		public FileScriptProcessor(IDataService dataService, IUserMessageService userMessageService, IAccessLevelService accessLevelService,
            IResourceUtil resourceUtil) : base(dataService, userMessageService, accessLevelService, resourceUtil, false)
		{
            // Keys are compared with group 1 of a match, case-sensitively, so "If(" or "Delay(" is
            // not handled here and falls through to the base processor.
            statementsMap = new Dictionary<string, Func<Match, bool>>
            {
                { "if", OnProcessIf },
                { "for", OnProcessLoop },
                { "exit", OnProcessMethod },
                { "delay", OnProcessMethod }
            };
        }
		
		/// <summary>
		/// Main function in charge of processing the whole file and matching and further processing statements as defined.:
		/// e.g.: Control Flow (if/else) / Loops (for) / functions/Operations (Basic Methods or Operations -> assignments, comparisons, etc)
		/// </summary>
		/// <param name="input">File Contents represented as ORDERED string of lines</param>
		/// <returns>True if the execution was successful and False otherwise</returns>
		public Task<bool> ProcessInput(string[] input)
        {
			// Re-start artifact
            tokenSource = new CancellationTokenSource();
            // IsActive stays true after the run ends; only Stop clears it. Each call replaces
            // tokenSource, so Stop cancels only the latest run.
            IsActive = true;

			// Main flow
            return Task.Run(async () =>
            {
	            // The start event fires before parsing. The end event fires after a normal finish
	            // and after a caught exception alike.
	            ActivityHandler?.Invoke(this, new ActivityArgs(true));
                bool result = true;

                try
				{
					// extra data validation
		            var script = input.Where(x => !x.TrimStart().StartsWith(";") && !x.TrimStart().StartsWith("//") && !string.IsNullOrEmpty(x));

					// simplify literal string statements (get rid of unneeded whitespaces)
		            var rawInput = CompressLines(script).Replace("\r", string.Empty).Replace(" ", string.Empty);

					// To hold all the matches found by the regex in our file within the range of all the The Statements we support (as per the map defined in the constructor of the class)
					List<Match> matchResults = new List<Match>();
					
					// Match results based on order:

					// 1. Evaluate IFs / ELSE Statements with RegEx
		            var matches = Regex.Matches(rawInput, IF);
		            // The order of these passes matters. Each later pass filters its matches
		            // against those already collected, so IF and FOR claim their text before
		            // functions and operations.
		            matchResults.AddRange(matches.Cast<Match>().ToArray().Where(x => !x.Contains(matchResults)));

					// 2. Evaluate FOR Statements with RegEx
		            matches = Regex.Matches(rawInput, FOR);
		            matchResults.AddRange(matches.Cast<Match>().ToArray().Where(x => !x.Contains(matchResults)));

					// 3. Evaluate Functions/Methods with RegEx (e.g.: ClearDTC(XXXXXX))
		            matches = Regex.Matches(rawInput, FUNCTIONS);
		            matchResults.AddRange(matches.Cast<Match>().ToArray().Where(x => !x.Contains(matchResults)));

					// 4. Evaluate Operations with RegEx (e.g.: =,  >,  <)
		            matches = Regex.Matches(rawInput, OPERATIONS);
		            matchResults.AddRange(matches.Cast<Match>().ToArray().Where(x => !x.Contains(matchResults)));

					// Order matches based just in case they're not ordered (they should be but, you know...): 1, 2, ..., n statements in the script
					var orderedMatchResults = matchResults.OrderBy(x => x.Index);

					// Sequence Index for processing (Matches SORTED by INDEX in FIFO)
					int sequenceIndex = 1;
		            // With zero matches the loop body never runs, so the percentage below never
		            // divides by zero.
		            int sequenceCount = orderedMatchResults.Count();

					// Main script processing by Executing FOREACH -> SCRIPT Line in SEQUENCE per SCRIPT REGEX Match Found
					foreach (var match in orderedMatchResults)
		            {
						// Break if cancellation token has been invoked
						if (tokenSource.IsCancellationRequested)
			                break;

						// Cancellation is checked only between top-level statements. A running
						// delay, loop or block finishes first.
						LogFile.LogInfo("---------------------------------------------------------------------");
			            LogFile.LogInfo($"Executing Terminal Valid Script Line #{sequenceIndex}: {match.Value}");

						int sequenceAsPercentage = (sequenceIndex * 100) / sequenceCount;
						
						// Activity Progress UI Update...
			            ActivityProgressHandler?.Invoke(this, new ActivityProgressEventArgs($"Processing script {sequenceIndex}:\n\n{match.Value}", sequenceAsPercentage, null));

						// Check if it's in the Statements MAP, in which case we call the respective function associated with that statement
						if (statementsMap.ContainsKey(match.Groups[STATEMENT_INDEX].Value))
                        {
                            // A false result from a handler is only logged; the script carries on.
                            if (!statementsMap[match.Groups[STATEMENT_INDEX].Value].Invoke(match))
                            {
                                LogFile.LogWarning($"Skipping script Value:{match.Value}. Script executed with errors!");
                            }
                        }
						// Process the as a call for the ScriptProcessor default processing (e.g. it'll execute an attribute read/write)
                        else if (!await base.ProcessInput(match.Value))
                        {
                            LogFile.LogWarning($"Skipping script Value:{match.Value}. Script unrecognized!");
                        }

						// Move to the next match index (script line to execute)
		                sequenceIndex++;
		            }

					LogFile.LogInfo($"Terminal Script Lines Executed: {sequenceIndex}; Script Complete ============================================================");
		            LogFile.LogInfo("");
				}
				catch (Exception e)
				{
					LogFile.LogError("ProcessInput", e.Message, e);
		            result = false;
				}

                ActivityHandler?.Invoke(this, new ActivityArgs(false));
                return result;
            }, tokenSource.Token);
        }

		/// <summary>
		/// Stops the execution
		/// </summary>
        public override void Stop()
        {
            // This can run from inside the script via exit(). The current statement still
            // completes, and listeners get the inactive event here and again when the task ends.
            tokenSource?.Cancel();
            IsActive = false;
            ActivityHandler?.Invoke(this, new ActivityArgs(false));
        }

		/// <summary>
		/// Helper function to compress the lines of strings into a single string
		/// </summary>
		/// <param name="lines">Lines in the script</param>
		/// <returns>All lines in one sequence</returns>
		private string CompressLines(IEnumerable<string> lines)
		{
			// AppendLine ends each line with Environment.NewLine. The caller strips "\r", so the
			// patterns see "\n" only.
			var sb = new StringBuilder();
            foreach (var line in lines)
            {
                sb.AppendLine(line);
            }

			return sb.ToString();
		}

		/// <summary>
		/// Evaluate and execute a method: delay, exit
		/// </summary>
		/// <param name="match"></param>
		/// <returns></returns>
		private bool OnProcessMethod(Match match)
        {
			// Get params
            var funcParams = Regex.Match(match.Groups[2].Value, FUNCTION_PARAMS);
            // Group 1 is the name and group 2 the raw argument list, e.g. "delay(10,s)" gives "10"
            // and "s".
            switch (match.Groups[1].Value)
            {
				// Delay
                case "delay":
                    OnDelay(funcParams.Groups[1].Value, funcParams.Groups[2].Value);
                    break;

				// Exit method (cancel script exec)
                case "exit":
                    Stop();
                    break;

                default:
                    LogFile.LogWarning($"Skipping script Value:{match.Value}. Script unrecognized!");
                    return false;
            }

            return true;
        }

		/// <summary>
		/// Evaluate and execute a loop: statement values must be integers
		/// </summary>
		/// <param name="match"></param>
		/// <returns></returns>
		private bool OnProcessLoop(Match match)
        {
			// 2 to 3 match statement for-loop validation and operation sequence determination
            if (int.TryParse(match.Groups[4].Value, out var begin) && int.TryParse(match.Groups[5].Value, out var end))
            {
				// Perform based on the returns of the for-loop statement match validation
                for (int index = begin; index < end; index++)
                {
					// Process all sub-statement sequence
                    List<Match> matchResults = new List<Match>();

                    // The begin bound is inclusive and the end bound exclusive, so "for(i=0:2)"
                    // runs the body twice, and end <= begin runs it not at all. The body is
                    // re-matched on each pass using only FUNCTIONS and OPERATIONS, and the loop
                    // variable is not passed into it.
                    var matches = Regex.Matches(match.Groups[6].Value, FUNCTIONS);
                    matchResults.AddRange(matches.Cast<Match>().ToArray());

                    matches = Regex.Matches(match.Groups[6].Value, OPERATIONS);
                    matchResults.AddRange(matches.Cast<Match>().ToArray());

					// Per order the regex matched, execute the sequence statements
                    var orderedMatchResults = matchResults.OrderBy(x => x.Index);
                    foreach (var loopMatch in orderedMatchResults)
                    {
						// Some instruction in the sequence needs to be further processed. e.g.: if/for statement, methods, operations, or other function
                        if (statementsMap.ContainsKey(loopMatch.Groups[STATEMENT_INDEX].Value))
                        {
                            if (!statementsMap[loopMatch.Groups[STATEMENT_INDEX].Value].Invoke(loopMatch))
                            {
                                LogFile.LogWarning($"Skipping script Value:{loopMatch.Value}. Script executed with errors!");
                            }
                        }
                        else
                        {
                            // The handler signature is synchronous, so each body statement is
                            // awaited by blocking.
                            base.ProcessInput(loopMatch.Value).GetAwaiter().GetResult();
                        }
                    }
                }
            }
            else
            {
                LogFile.LogWarning($"Skipping script Value:{match.Value}. Invalid values!");
            }

            // Returns true even for invalid bounds; those are only logged.
            return true;
        }

		/// <summary>
		/// Evaluate the IF statement and evaluate matching scripts inside the IF or ELSE respectively.
		/// </summary>
		/// <param name="match">match to parse the IF statement</param>
		/// <returns>True if the execution could be completed. False if not.</returns>
		private bool OnProcessIf(Match match)
		{
			// Each operand is either a number literal or an attribute name read through
			// DataService. If either operand cannot be resolved, this returns false and neither
			// block runs.
			bool ifStatement;
			clsDataContainer leftData = null;
			clsDataContainer rightData = null;
            
			// step 1 validate IF statement format, return false to stop any further processing if IF statement has invalid format
			if (double.TryParse(match.Groups[3].Value, out var left) || DataService.ReadAttribute(match.Groups[3].Value.Trim(), out leftData, out var _))
			{
				if (double.TryParse(match.Groups[5].Value, out var right) || DataService.ReadAttribute(match.Groups[5].Value.Trim(), out rightData, out var _))
				{
					// if statement check
					if (leftData != null)
					{
						// Because || short-circuits, a numeric literal never triggers an attribute
						// read and its data stays null; only a read attribute overrides the parsed
						// number.
						left = leftData.GetFloat();
					}

					if (rightData != null)
					{
						right = rightData.GetFloat();
					}
					
					// Do comparison
					ifStatement = Convert.ToBoolean(Extensions.DoOperation(left, right, match.Groups[4].Value));
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			// Step 2 evaluate the operation as a control flow to determine what script sequence to run
            string[] scriptLines = new string[] { };
			
			// IF statement true, get all lines in the IF block 
            if (ifStatement)
            {
                // Each line of the chosen block goes whole to the base processor, with spaces
                // already removed.
                scriptLines = match.Groups[6].Value.Trim().Split('\n');
            }
			// IF statement was false and there was an ELSE block defined in the script, get those script lines
            else if (!string.IsNullOrEmpty(match.Groups[8].Value))
            {
                scriptLines = match.Groups[8].Value.Trim().Split('\n');
            }

			// Sequentially process ALL lines in the script divided by newline
            foreach (var line in scriptLines)
            {
                // Wait for each line of the block to finish before moving on
                base.ProcessInput(line).GetAwaiter().GetResult();
            }

            // Returns true whether or not the block lines succeed.
            return true;
        }

		/// <summary>
		/// Evaluate the delay and execute it at this point in the script
		/// </summary>
		/// <param name="time"></param>
		/// <param name="um"></param>
		private void OnDelay(string time, string um)
        {
			// Only numerical values are allowed to declare the delay time
            if (double.TryParse(time, out var asDouble))
            {
				// Treat this delay as seconds
                if (string.IsNullOrEmpty(um))
                {
                    // A bare number means seconds, so "delay(10)" waits 10 s. This blocks the
                    // worker thread and does not observe the cancellation token.
                    Task.Delay(TimeSpan.FromSeconds(asDouble)).GetAwaiter().GetResult();
                    return;
                }

				// Second argument of delay parameters in the script is a number, WHICH UNIT OF MEASURE?
                switch (um.Trim()[0])
                {
                    // Only the first character of the unit is read, except that "ms" means
                    // milliseconds; any other unit starting with 'm' means minutes.
                    case 'm' when um.Trim() == "ms":
                        Task.Delay(TimeSpan.FromMilliseconds(asDouble)).GetAwaiter().GetResult();
                        break;

                    case 'm':
						Task.Delay(TimeSpan.FromMinutes(asDouble)).GetAwaiter().GetResult();
						break;

                    case 'h':
                        Task.Delay(TimeSpan.FromHours(asDouble)).GetAwaiter().GetResult();
                        break;

                    case 's':
						Task.Delay(TimeSpan.FromSeconds(asDouble)).GetAwaiter().GetResult();
						break;
                    default:
                        LogFile.LogWarning("Delay", $"Unit of measure not recognized. {um}");
                        break;
                }
                return;
            }

            // A delay whose time is not a number is skipped after this warning.
            LogFile.LogWarning("Delay", $"First parameter not valid. {time}");
        }
    }
}
