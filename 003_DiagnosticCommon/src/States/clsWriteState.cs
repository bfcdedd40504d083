/*
 * Parses a write-state text such as ">=10" or "50" into a comparison operator and a step number,
 * then decides whether an attribute may be written at a given manufacturing step. The constructor
 * resets to defaults that allow every step, and parses only non-empty text. Problems found while
 * parsing go into SourceErrors instead of being thrown. ProcessWriteState wraps construction and
 * reports success only when that list is empty. IsStateWriteable then compares the step, cast to
 * int, with the stored value under the stored operator.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using static Diagnostic.Common.Constants.Constant;

namespace Diagnostic.Common.States
{
    public class clsWriteState
    {
        /// <summary>
        /// Set from the parsed text. It stays NO_TEST when the text is empty or fails to parse.
        /// </summary>
        public ManufacturingWriteStateOperators EqualityTestStateOperator {get; private set;}

		public string WriteStateFromDB { get; private set; } = "";

        /// <summary>
        /// Remains -1 until a valid step number has been parsed.
        /// </summary>
        public int EqualityTestStateValue { get; private set; } = -1;

        /// <summary>
        /// True means IsStateWriteable allows every step. It is cleared only when both the number
        /// and the operator parse as valid, so a text that fails to parse still allows every step,
        /// and only SourceErrors shows the failure.
        /// </summary>
        public bool AllowAllStates { get; private set; } = true;

		/// <summary>
		/// Collects readable error lines from parsing. The constructor replaces this list, so
		/// errors from an earlier instance never carry over.
		/// </summary>
		public List<string> SourceErrors = new List<string>();

		public clsWriteState(string CallingFunction, string AttributeNameCIA, string WriteStateSourceText)
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			try
			{
				SourceErrors = new List<string>();

				WriteStateFromDB = WriteStateSourceText;

				LoadDefaults();

				// An empty text keeps the defaults. A null text throws here, and the catch logs it
				// while the defaults stay in place.
				if (WriteStateSourceText.Length == 0)
				{
					LoadDefaults();
				}
				else
				{
					ParseOperatorValueFromSourceString(CallingFunction, AttributeNameCIA);
				}
			}
			catch (Exception ex)
			{
				string msg = "Error Creating Attribute WriteState; Source: " + WriteStateSourceText;
				LogFile.LogError(sCurrMethod, msg, ex, false, false);
			}
		}

		private void LoadDefaults()
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			try
			{
				EqualityTestStateOperator = ManufacturingWriteStateOperators.NO_TEST;
				EqualityTestStateValue = -1;
                AllowAllStates = true;
			}
			catch (Exception ex)
			{
				string msg = "Error Loading Default Values";
				LogFile.LogError(sCurrMethod, msg, ex, false, false);
			}

			return;
		}


		private bool ParseOperatorValueFromSourceString(string OriginalCallingFunction, string AttributeNameCIA)
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			bool bReturn = false;

			try
			{
				// GetParametersFromSource returns true only after it has stored a valid operator
				// and value, and in that case the numeric part is never empty.
				if (GetParametersFromSource(out string sNumericOnly, out string sNonNumeric))
				{
					if (sNonNumeric.Length > 0 && sNumericOnly.Length > 0)
					{
						bReturn = true;
					}
					else if (sNonNumeric.Length == 0 && sNumericOnly.Length > 0)
					{
						bReturn = true;
					}
					else
					{
						// Force nothing to Processed if neither number found
                        SourceErrors.AddRange(GetConstructorInvalidFormatErrors(OriginalCallingFunction, AttributeNameCIA, WriteStateFromDB));
						LoadDefaults();
					}
				}
			}
			catch (Exception ex)
			{
				string msg = "Error Parsing '" + WriteStateFromDB + "'";
				LogFile.LogError(sCurrMethod, msg, ex, false, false);
			}

			return bReturn;
		}

		/// <summary>
		/// Splits the text into its numeric characters and everything else, then checks both parts.
		/// Example "&gt;=10": numeric "10", rest "&gt;=", and 2+2 equals the length 4. The rest
		/// starts at index 0, and "&gt;=" maps to GREATER_THAN_OR_EQUAL. The fields are set only
		/// when both parts are valid. On any failure, both out values are cleared and an error is
		/// added.
		/// </summary>
		private bool GetParametersFromSource(out string NumericOnly, out string NonNumeric)
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			bool bReturn = false;

			NumericOnly = "";
			NonNumeric = "";

			bool bNumericFound = false;
			bool bNonNumericFound = false;
			bool bValidNumeric = false;
			bool bValidNonNumeric = false;

			ManufacturingWriteStateOperators eStateEqualityTestOperator = ManufacturingWriteStateOperators.INVALID_DEFINITION;

			try
			{
				string sWriteState = WriteStateFromDB;

				NumericOnly = clsConfig.GetNumericCharsOnlyFromStringViaRegex(sCurrMethod, sWriteState);

				if (NumericOnly.Length == 0)
				{
					SourceErrors.Add("Error: No Numbers found in " + sWriteState + ", " + Constant.WriteaStateColumnHeadingTextRequired + " is invalid.");
				}
				else
				{
					bNumericFound = true;

					NonNumeric = sWriteState;

					// Deletes every occurrence of each numeric character from the text, so
					// whatever remains is the operator candidate.
					foreach (char ch in NumericOnly)
					{
						NonNumeric = NonNumeric.Replace(ch.ToString(), string.Empty);
					}

					if (NonNumeric.Length > 0)
					{
						bNonNumericFound = true;
					}

					if (bNumericFound && bNonNumericFound)
					{
						// Rejects any text whose two parts do not together account for every
						// character.
						if (NumericOnly.Length + NonNumeric.Length != sWriteState.Length)
						{
							SourceErrors.Add("Error: '" + NumericOnly + "'.Length + '" + NonNumeric + "'.Length != '" + sWriteState + "'.Length.");

							bNumericFound = false;
							bNonNumericFound = false;
						}
						else if (sWriteState.IndexOf(NonNumeric) != 0)
						{
							SourceErrors.Add("Error: '" + sWriteState + "' does not Start with '" + NonNumeric + "'.");

							bNumericFound = false;
							bNonNumericFound = false;
						}
					}
					else if (bNumericFound && !bNonNumericFound)
					{
						if (NumericOnly.Length != sWriteState.Length)
						{
							SourceErrors.Add("Error: '" + NumericOnly + "'.Length != '" + sWriteState + "'.Length.");

							bNumericFound = false;
						}
					}

					if (bNumericFound)
					{
						// The number counts as a state only if the step lookup returns a non-empty
						// description for it.
						if (ManufacturingStep.GetDescriptionForLastStepValue(sCurrMethod, NumericOnly).Length == 0)
						{
							SourceErrors.Add("Error: " + NumericOnly + " is Not a Valid " + Constant.WriteaStateColumnHeadingTextRequired + " State.");
						}
						else
						{
							bValidNumeric = true;
						}
					}

					if (bNonNumericFound)
					{
						if (NonNumeric.Length > 2)
						{
							SourceErrors.Add("Error: " + NonNumeric + " is Not a Valid " + Constant.WriteaStateColumnHeadingTextRequired + " Equality Operator.");
						}
						else
						{
							// These two arrays are parallel, so each operator text must stay at
							// the same index as its enum value. Matching is exact, so "=<" or "=>"
							// is rejected.
							string[] sValidOperators = { "<=", ">=", "=", ">", "<" };
							ManufacturingWriteStateOperators[] eValidOperators = {	ManufacturingWriteStateOperators.LESS_THAN_OR_EQUAL,
																					ManufacturingWriteStateOperators.GREATER_THAN_OR_EQUAL,
																					ManufacturingWriteStateOperators.EQUAL,
																					ManufacturingWriteStateOperators.GREATER_THAN,
																					ManufacturingWriteStateOperators.LESS_THAN
																				};

							int iIdx = -1;

							foreach (var ch in sValidOperators)
							{
								++iIdx;

								if (ch.CompareTo(NonNumeric) == 0)
								{
									eStateEqualityTestOperator = eValidOperators[iIdx];

									bValidNonNumeric = true;
									break;
								}
							}

							if (bValidNonNumeric == false)
							{
								SourceErrors.Add("Error: '" + NonNumeric + "' is Not a Valid " + Constant.WriteaStateColumnHeadingTextRequired + " Equality Operator....");
							}
						}
					}
				}

				if (bNumericFound && bNonNumericFound)
				{
					if (bValidNumeric && bValidNonNumeric)
					{
						EqualityTestStateOperator = eStateEqualityTestOperator;
						EqualityTestStateValue = int.Parse(NumericOnly);
						AllowAllStates = false;

						bReturn = true;
					}
					else
					{
						NumericOnly = "";
						NonNumeric = "";
					}
				}
				else if (bNumericFound && !bNonNumericFound)
				{
					if (bValidNumeric)
					{
						EqualityTestStateOperator = ManufacturingWriteStateOperators.EQUAL;
						EqualityTestStateValue = int.Parse(NumericOnly);
						AllowAllStates = false;

						bReturn = true;
					}
					else
					{
						NumericOnly = "";
						NonNumeric = "";
					}
				}
				else
				{
					NumericOnly = "";
					NonNumeric = "";
				}
			}
			catch (Exception ex)
			{
				string msg = "Error Parsing " + WriteStateFromDB;
				LogFile.LogError(sCurrMethod, msg, ex, false, false);
			}

			return bReturn;
		}

		/// <summary>
		/// Returns true for every step when AllowAllStates is set. Otherwise it compares the step
		/// number with EqualityTestStateValue. Example "&gt;=10": step 12 passes and is logged as
		/// info, while step 5 fails and is logged as a warning. INVALID_DEFINITION, any unknown
		/// operator, and any exception all return false.
		/// </summary>
		public bool IsStateWriteable(string CallingFunction, ManufacturingSteps CurrentManufacturingStep)
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			bool bStateWriteable = false;
            bool bLogWarning = false;

			try
			{
				if (AllowAllStates)
				{
					bStateWriteable = true;
				}
				else
				{
					switch (EqualityTestStateOperator)
					{
						// The parser shown here never pairs NO_TEST with AllowAllStates false, but
						// this case still allows the write if that pair occurs.
						case ManufacturingWriteStateOperators.NO_TEST:
							bStateWriteable = true;
							break;

						case ManufacturingWriteStateOperators.LESS_THAN:
							if ((int) CurrentManufacturingStep < EqualityTestStateValue)
							{
								bStateWriteable = true;
							}
                            else
                            {
                                bLogWarning = true;
                            }
							break;

						case ManufacturingWriteStateOperators.LESS_THAN_OR_EQUAL:
							if ((int) CurrentManufacturingStep <= EqualityTestStateValue)
							{
								bStateWriteable = true;
							}
							else
							{
								bLogWarning = true;
							}
							break;

						case ManufacturingWriteStateOperators.EQUAL:
							if ((int) CurrentManufacturingStep == EqualityTestStateValue)
							{
								bStateWriteable = true;
							}
							else
							{
								bLogWarning = true;
							}
							break;

						case ManufacturingWriteStateOperators.GREATER_THAN_OR_EQUAL:
							if ((int) CurrentManufacturingStep >= EqualityTestStateValue)
							{
								bStateWriteable = true;
							}
							else
							{
                                bLogWarning = true;
							}
							break;

						case ManufacturingWriteStateOperators.GREATER_THAN:
							if ((int) CurrentManufacturingStep > EqualityTestStateValue)
							{
								bStateWriteable = true;
							}
							else
							{
                                bLogWarning = true;
							}
							break;

						case ManufacturingWriteStateOperators.INVALID_DEFINITION:
						default:
							LogFile.LogErrorNoException(CallingFunction + "." + sCurrMethod, "Unable to process '" + WriteStateFromDB + "', write disallowed until this is resolved.");
							break;
					}

					if (bLogWarning)
					{
						LogFile.LogWarning(CallingFunction + "." + sCurrMethod, string.Format("Write disallowed; Current State: {0} is not {1} {2}.", (int) CurrentManufacturingStep, EqualityTestStateOperator, EqualityTestStateValue));
					}

					if (bStateWriteable)
					{
						LogFile.LogInfo(CallingFunction + "." + sCurrMethod, string.Format("Write allowed; Current State: {0} is {1} {2}.", (int) CurrentManufacturingStep, EqualityTestStateOperator, EqualityTestStateValue));
					}
				}
			}
			catch (Exception ex)
			{
				string msg = string.Format("Error Testing Attribute MfgWriteableState; Source: {0}, Manugacturing Step to Verify: {1}", WriteStateFromDB, CurrentManufacturingStep);
				LogFile.LogError(CallingFunction + "." + sCurrMethod, msg, ex, false, false);
			}

			return bStateWriteable;
		}

		public static bool ProcessWriteState(string AttributeNameCIA, ref string SourceWriteState, ref clsWriteState cWriteState, string CallingFunction, out List<string> lsErrors)
		{
			String sCurrMethod = MethodBase.GetCurrentMethod().Name;

			bool bReturn = false;

			lsErrors = new List<string>();

			try
			{
				// Only text made up entirely of whitespace is trimmed, which turns it into an
				// empty text that allows every step. Text with real content keeps its spaces and
				// fails parsing. A null source throws, is caught, and returns false with an empty
				// error list.
				if ((SourceWriteState.Trim().Length == 0) && (SourceWriteState.Length > 0))
				{
					LogFile.LogWarning(sCurrMethod, "Warning: Clean up " + AttributeNameCIA + ", the " + Constant.WriteaStateColumnHeadingTextRequired + " cell has white space char(s) that should be removed");
					SourceWriteState = SourceWriteState.Trim();
				}

				// Replaces the caller's instance through the ref parameter, even when parsing
				// reports errors.
				cWriteState = new clsWriteState(CallingFunction, AttributeNameCIA, SourceWriteState);

				if (cWriteState.SourceErrors.Count > 0)
				{
					lsErrors.AddRange(cWriteState.SourceErrors);
				}
				else if (cWriteState.AllowAllStates)
				{
					bReturn = true;
				}
				else
				{
					bReturn = true;
				}
			}
			catch (Exception ex)
			{
				string msg = "Error Processing " + Constant.WriteaStateColumnHeadingTextRequired + " from Source: " + SourceWriteState;
				LogFile.LogError(sCurrMethod, msg, ex, false, false);
			}

			return bReturn;
		}

		/// <summary>
		/// Builds the guidance text for an invalid write state. With SkipColumn set, every line
		/// gets a five-space indent, and the blank lines and the count summary are left out, so
		/// ErrorCount and eColumn are unused in that mode.
		/// </summary>
		public static List<string> GetDBTestReportErrors(int ErrorCount, AttributeItem eColumn, bool SkipColumn = false)
		{
			List<string> msgs = new List<string>();

			string sPrefix = SkipColumn ? "     " : "";

			if (!SkipColumn)
			{
				msgs.Add("");
			}

            msgs.Add(sPrefix + "Each Valid " + Constant.WriteaStateColumnHeadingTextRequired + " must be an Equality Operator and a Single Valid 8-bit State Number, or simply a Single Valid 8-bit State Number.");

			if (!SkipColumn)
			{
				msgs.Add("");
			}

			msgs.Add(sPrefix + "Examples:    '>0'  '>=10'  '=20'  '<=30'  '<40'  '50'");

			if (!SkipColumn)
			{
				msgs.Add("");
			}

			if (!SkipColumn)
			{
                msgs.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", ErrorCount, eColumn));
				msgs.Add("");
			}

			return msgs;
		}

		/// <summary>
		/// Builds the error block for one attribute: a header, the raw text, and a hex dump of it
		/// to expose invisible characters. It then adds the indented guidance, which is why the
		/// count is passed as -1 with SkipColumn set, and ends with a blank separator line.
		/// </summary>
		public static List<string> GetConstructorInvalidFormatErrors(string OriginalCallingFunction, string AttributeNameCIA, string WriteStateSource)
		{
			List<string> msgs = new List<string>();

			msgs.Add(OriginalCallingFunction + ", Attribute '" + AttributeNameCIA + "' " + Constant.WriteaStateColumnHeadingTextRequired + " Configuration Error");
            msgs.Add("     " + Constant.WriteaStateColumnHeadingTextRequired + " Configuration is Invalid:  " + WriteStateSource);
			msgs.Add("     Hex: " + clsConfig.ByteArrayToHexForDisplay(clsConfig.StringToByteArray(WriteStateSource)));
			msgs.AddRange(GetDBTestReportErrors(-1, AttributeItem.MFG_WRITE_STATE, true));
			msgs.Add("");
			
			return msgs;
		}
	}
}
