using System;
using System.Collections.Generic;
using System.Linq;


namespace Diagnostic.Common.Data
{
    /// <summary>
    /// PickList holds a list of name:value1,value2,value3 etc strings.
    /// </summary>
    public class PickList
    {
        public bool Valid;

        public string SourceRecord = "";

        public string Name = "";
        public List<string> SourceErrors = new List<string>();

        public List<string> Values = new List<string>();
        public List<string> Abbreviations = new List<string>();
        public List<string> Descriptions = new List<string>();

        public List<string> lsToString = new List<string>();


        /// <summary>
        /// Parse a picklist string.
        /// </summary>
        /// <param name="sSource">name:value1,2,3, for example</param>
        public PickList(string sSource)
        {
            this.SourceRecord = sSource;

            int intCount = -1;
            int intValueCount = -1;

            string[] Records = sSource.Split(',');

            try
            {
                foreach (string sPart in Records)
                {
                    intCount = intCount + 1;

                    if (intCount == 0)
                    {
                        if (sPart.Trim().Length == 0)
                        {
                            this.Valid = false;
                            this.SourceErrors.Add("Empty Record");

                            this.lsToString.Add("Empty Record");
                            this.lsToString.Add("Source Record: " + this.SourceRecord);
                            this.lsToString.Add("Valid = FALSE");

                            return;
                        }

                        this.Name = sPart;
                        this.lsToString.Add("PickList Name: " + this.Name);
                    }
                    else                // values
                    {
                        intValueCount = intValueCount + 1;

                        if (sPart.Contains(':'))  // Has Abbreviation/Description
                        {
                            string[] vd = sPart.Split(':');  // [0]=Value [1]=Abbreviation/Description

                            this.Values.Add(vd[0].Trim());

                            if (vd[1].Contains("-"))
                            {
                                string[] ad = vd[1].Split('-');

                                this.Abbreviations.Add(ad[0].Trim());
                                this.Descriptions.Add(ad[1].Trim());

                                this.lsToString.Add(this.Name + "[" + intValueCount.ToString() + "]   Value '" + this.Values[intValueCount] + "', Abbreviation '" + this.Abbreviations[intValueCount] + "', Description '" + this.Descriptions[intValueCount] + "'");
                            }
                            else
                            {
                                this.Abbreviations.Add(vd[1].Trim());
                                this.Descriptions.Add(vd[1].Trim());
                                this.lsToString.Add(this.Name + "[" + intValueCount.ToString() + "]   Value '" + this.Values[intValueCount] + "', Description '" + this.Descriptions[intValueCount] + "'");
                            }
                        }
                    }
                }

                this.Valid = this.Verify(out this.SourceErrors);

                this.lsToString.Add("Source Record: " + this.SourceRecord);
                if (this.SourceErrors.Count > 0)
                {
                    this.lsToString.Add("Errors: " + this.SourceErrors.Count.ToString());
                    this.lsToString.AddRange(this.SourceErrors);
                }
                this.lsToString.Add("Valid: " + this.Valid.ToString().ToUpper());
            }
            catch (Exception x)
            {
                this.Valid = false;
                this.SourceErrors.Add("Exception Parsing PickList; Record: " + sSource);
                this.SourceErrors.Add("Exception Parsing PickList; Exception: " + clsConfig.GetErrorString(x));

                if (this.SourceErrors.Count > 0)
                {
                    this.lsToString.Add("Errors: " + this.SourceErrors.Count.ToString());
                    this.lsToString.AddRange(this.SourceErrors);
                }
            }
        }


        /// <summary>
        /// Test to see if the contents of the PickList are valid.
        /// </summary>
        /// <param name="lsFailures">Failures that are detected.</param>
        /// <returns>bool</returns>
        public bool Verify(out List<string> lsFailures)
        {
            bool boolResult = false;
            lsFailures = new List<string>();

            try
            {
                // sName
                if (this.Name.Length == 0)
                {
                    lsFailures.Add("Error: PickList Name is <blank>");
                }

                // ValuesList
                else if (this.Values.Count == 0)
                {
                    lsFailures.Add("Error: Values[] is empty");
                }
                // Description list
                else if (this.Descriptions.Count == 0)
                {
                    lsFailures.Add("Error: Descriptions[] is empty");
                }
                // lists don't match
                else if (this.Values.Count != this.Descriptions.Count)
                {
                    lsFailures.Add("Error: Values[].Count !=  Descriptions[].Count");
                }
                else
                {
                    boolResult = true;
                }
            }
            catch (Exception x)
            {
                lsFailures.Add("Exception: " + clsConfig.GetErrorString(x));
            }

            return boolResult;
        }


        /// <summary>
        /// Returns the Description for a Value from the PickList.
        /// Value is case insensitive.
        /// </summary>
        /// <param name="sValue">Value to search for.</param>
        /// <param name="sReturnDescription">Description associated with the Value</param>
        /// <returns></returns>
        public bool DescriptionAndAbbreviationFromValue(string sValue, out string sReturnDescription, out string sReturnAbbreviation)
        {
            sReturnDescription = string.Empty;
            sReturnAbbreviation = string.Empty;

            int vlCount = -1;
            foreach (string strValue in Values)
            {
                vlCount++;
                if (sValue.ToLower().CompareTo(strValue.ToLower()) == 0)
                {
                    sReturnDescription = this.Descriptions[vlCount];
                    sReturnAbbreviation = this.Abbreviations[vlCount];
                    return true;
                }
            }
            return false;
        }
    }
}
