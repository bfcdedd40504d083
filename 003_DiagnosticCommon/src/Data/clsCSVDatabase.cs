/*
 * Loads an attribute database workbook into keyed lookups and answers queries about it. The
 * constructor runs ReadExcelSpreadsheetAndCreateDictionary, which copies the rows of the first
 * worksheet into AttributeFileLines and those of the second into PickListFileLines. It then builds
 * dbPickLists first, because the attribute pass resolves each row's pick list against that
 * dictionary. The attribute pass turns each accepted row into one DataField and files it under its
 * lower-cased name in dbMain, in the topical subsets, in the class/instance/attribute index and in
 * the tag index. All later queries, reports and Confirm checks read those shared dictionaries, so
 * they give useful answers only after loading has finished and IsLoaded is true.
 */
using Diagnostic.Common.Constants;
using Diagnostic.Common.Logging;
using Diagnostic.Common.Services.Abstract;
using Diagnostic.Common.States;
using Diagnostic.Common.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Diagnostic.Common.Data
{
  public class clsCSVDatabase
  {
    #region Variables and enumerations
    /// <summary>
    /// Cell text of each kept row of the first worksheet, one string per cell, with null cells
    /// stored as empty strings; read by LoadDictionaryAfterParsingAllExcelRows.
    /// </summary>
    private List<string[]> AttributeFileLines;
    /// <summary>
    /// Cell text of each kept row of the second worksheet after its heading row, in the same form;
    /// read by LoadPickListsAfterParsingAllRows.
    /// </summary>
    private List<string[]> PickListFileLines;
    /// <summary>
    /// Maps upper-cased data type text such as "UINT16" to its AttributeDataType. It is rebuilt at
    /// the start of each load attempt and used both to validate rows and to build each DataField.
    /// </summary>
    private Dictionary<string, AttributeDataType> dbType;
    /// <summary>
    /// Every loaded attribute keyed by its lower-cased name. The subset dictionaries below hold the
    /// same DataField objects, so a change made through one entry is seen through all of them.
    /// </summary>
    public Dictionary<string, DataField> dbMain;
    /// <summary>
    /// Subset of dbMain whose "read while measuring" cell (column 13) was Y; listed by
    /// GetListOfStreamingAttributes.
    /// </summary>
    public Dictionary<string, DataField> dbStream;
    /// <summary>
    /// Subset of dbMain whose column 11 cell was Y.
    /// </summary>
    public Dictionary<string, DataField> dbInitialize;
    /// <summary>
    /// Subset with class ID 176 and attribute ID 103, 104 or 105.
    /// </summary>
    public Dictionary<string, DataField> dbMPC_ImportExport;
    /// <summary>
    /// Subset with class ID 176 and attribute IDs 100 to 105 or 107 to 110. It also takes any row
    /// whose lower-cased name matches clsAttributeIDs.saAdditionalMPCLoggingFields.
    /// </summary>
    public Dictionary<string, DataField> dbMPC_All;
    /// <summary>
    /// Subset with class ID 176 and attribute ID 114 or 115.
    /// </summary>
    public Dictionary<string, DataField> dbFieldChar;
    /// <summary>
    /// Subset with class ID 176 and attribute 106, or with class 48, instance 1 and attribute 112,
    /// 113 or 114.
    /// </summary>
    public Dictionary<string, DataField> dbElbow;
    /// <summary>
    /// The same DataFields keyed by the text clsConfig.GetDescriptionForIDList returns for their
    /// class, instance and attribute IDs. When two loaded rows share those IDs, only the first is
    /// kept.
    /// </summary>
    public Dictionary<string, DataField> dbAttributesByCIA;
    /// <summary>
    /// Subset whose class ID is 8 or 9.
    /// </summary>
    public Dictionary<string, DataField> dbAux;
    public Dictionary<string, DataField>[] dbAccessable;
    /// <summary>
    /// Maps tag text, as written, to every DataField carrying that tag in load order. The keys are
    /// case-sensitive, so tags that differ only by case are kept apart.
    /// </summary>
    public Dictionary<string, List<DataField>> dbTags;
    /// <summary>
    /// Pick lists keyed by lower-cased name; the first list loaded under a given name wins.
    /// </summary>
    public Dictionary<string, PickList> dbPickLists;
    /// <summary>
    /// Path of the workbook opened by ReadExcelSpreadsheetAndCreateDictionary; it is also echoed in
    /// the load summaries and error messages.
    /// </summary>
    private string _csvFilePath = "";
    /// <summary>
    /// Firmware version of the connected device. Rows whose minimum and maximum firmware cells
    /// exclude it are skipped during loading, and it is quoted in ConfirmAllAttributesExist
    /// failures.
    /// </summary>
    private string _stringDeviceFirmwareVersion = "";
    /// <summary>
    /// Shows the file-in-use retry prompt when the workbook cannot be opened.
    /// </summary>
    private readonly IUserMessageService clsMessages;
    /// <summary>
    /// Passed into every DataField, and used again to re-check access level text in
    /// GetReportOfColumnErrors.
    /// </summary>
    private readonly IAccessLevelService clsAccessLevels;
    #endregion Variables

    #region Database Initialize

    /// <summary>
    /// Set to true only at the end of a completed load in which dbMain received at least one
    /// attribute. It stays false after any failure, and also when the attribute sheet yields no
    /// rows.
    /// </summary>
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// The path and firmware version are stored before reading because the load reads both fields.
    /// Any exception from the load is caught here, logged and shown to the user; this includes
    /// DatabaseFileError for a missing sheet, an outdated layout, a missing file or a cancelled
    /// retry. Constructing therefore does not throw for these cases, and callers must check
    /// IsLoaded instead.
    /// </summary>
    public clsCSVDatabase(string CsvFilePath, string stringDeviceFirmwareVersion, IUserMessageService userService, IAccessLevelService accessLevelService)
    {

      clsMessages = userService;
      clsAccessLevels = accessLevelService;

      // Name of the running method, used as the log source for the messages below; the same
      // pattern opens most methods in this class.
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;

      try
      {
        _csvFilePath = CsvFilePath;
        _stringDeviceFirmwareVersion = stringDeviceFirmwareVersion;

        ReadExcelSpreadsheetAndCreateDictionary();
      }
      catch (Exception error)
      {
        string stringInfo = "Error Ocurred Initializing Database, CsvFilePath: " + CsvFilePath;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
        IsLoaded = false;

        string errMessage = "There is a problem with your attributes database, it appears to be corrupted, the application can not connect to the meter.";
        MessageBox.Show(errMessage, "Connection Error", MessageBoxButton.OK);
      }
    }
    /// <summary>
    /// First load pass. It turns each row of the pick list sheet into a PickList and stores the
    /// valid ones in a fresh dbPickLists. Invalid lines are logged and counted, and repeated names
    /// are logged and dropped. A summary is always logged at the end, even after an exception.
    /// </summary>
    private void LoadPickListsAfterParsingAllRows()
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;

      dbPickLists = new Dictionary<string, PickList>();

      // parse the CSV and initialize the Dictionary for ReadColumn
      string stringPickLists = "";
      string stringInfo = "";
      int intPickListCount = 0;
      int PickListsNotLoaded = 0;
      int PickListsDuplicates = 0;

      try
      {
        // Lines are read in sheet order, so when names collide the earliest row decides which list
        // is kept.
        foreach (var thisline in PickListFileLines)
        {

          // The counter is raised before the end test, so log line numbers start at 1 for the
          // first data row under the heading.
          intPickListCount++;

          // Loading stops at the first line whose first cell is empty, so rows after a gap in
          // column 0 are never read.
          if (thisline[0].Length <= 0)
          {
            // Abort if the end of the list is  '' (empty data)
            break;
          }

          // The cells are rejoined with ", " and handed to the PickList constructor; for example,
          // cells A, B and C become the text "A, B, C".
          stringPickLists = string.Join(", ", thisline);
          stringInfo = "Line #" + intPickListCount.ToString() + ": " + stringPickLists;

          PickList lst = new PickList(stringPickLists);
          if (!lst.Valid)
          {
            // Don't report unless there is data on the line, ignore empty lines
            string test = stringPickLists.Replace(',', ' ').Replace(" ", string.Empty).Trim();
            if (test.Length > 0)
            {
              LogFile.LogInfo("Error initialzing PickList: ");
              LogFile.LogInfo(lst.SourceErrors.ToArray());
              PickListsNotLoaded++;
            }
          }
          else
          {
            // initialize a new variable to make compare easier
            string stringName = lst.Name;


            // check that this isn't a duplicate first
            if (dbPickLists.ContainsKey(stringName.ToLower()))
            {

              LogFile.LogInfo(THIS_METHOD, "Error Loading Values:");
              LogFile.LogInfo("Error Parsing < " + stringInfo + " >");
              LogFile.LogInfo("Key < " + stringName.ToLower() + " > is already in the PickList Dictionary");
              LogFile.LogInfo("Look for other cases of Key < " + stringName + " >");
              PickListsDuplicates++;
              continue;
            }
            else
            {
              dbPickLists.Add(stringName.ToLower(), lst);            
            }

          }
        }
      }
      catch (Exception error)
      {
        string stringErrorInfo = "Error parsing line: " + stringInfo;
        LogFile.LogError(THIS_METHOD, stringErrorInfo, error, false, false, false);
      }

      // The Imported figure is the number of keys, so duplicates and invalid lines are not part of
      // it.
      LogFile.LogInfo(THIS_METHOD, "Summary:");
      LogFile.LogInfo(clsConfig.PadLead("Reading", 30) + _csvFilePath);
      LogFile.LogInfo(clsConfig.PadLead("PickLists", 30) + dbPickLists.Keys.Count + " Imported");
      LogFile.LogInfo(clsConfig.PadLead("Ignored", 30) + PickListsNotLoaded + " PickLists with invalid data");
      LogFile.LogInfo(clsConfig.PadLead("Duplicates", 30) + PickListsDuplicates + " PickLists with duplicate (pre-existing) names");
    }
    /// <summary>
    /// Fills lsValues with the values of the named pick list; sAttribute is used only in the log
    /// text. A missing list returns false with a message. An exception, for example from a null
    /// name, returns false with stringError still empty.
    /// </summary>
    public bool ReturnPickListValues(string stringAttribute, string sPickListName, out List<string> lsValues, out string stringError)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool boolSuccess = false;
      stringError = "";

      lsValues = new List<string>();
      try
      {
        // The lookup ignores case by lower-casing the name, which matches how
        // LoadPickListsAfterParsingAllRows stored the keys.
        if (dbPickLists.ContainsKey(sPickListName.ToLower()))
        {
          // initialize a pointer to the name and context
          // using a pointer avoids several attempts to access the list
          PickList lis = dbPickLists[sPickListName.ToLower()];

          // The values are added to a list created by this method, so the caller can change that
          // list without changing the stored PickList's collection.
          lsValues.AddRange(lis.Values);

          boolSuccess = true;
        }
        else
        {
          stringError = "Pick List '" + sPickListName + " not found, cannot continue..";
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Processing Attribute '" + stringAttribute + "' Value List for PickList: " + sPickListName;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return boolSuccess;
    }
    /// <summary>
    /// Resolves the name in three steps: the attribute must be in dbMain, its pick list cell must
    /// not be blank, and that name must be a key in dbPickLists. Each failing step sets its own
    /// message. On success sPickListName keeps the spelling stored in the DataField, which the
    /// other pick list methods accept because they lower-case it again.
    /// </summary>
    public bool GetPickListNameForAttribute(string stringAttribute, out string sPickListName, out string stringError)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool boolSuccess = false;
      stringError = "";
      sPickListName = "";

      try
      {
        if (dbMain.ContainsKey(stringAttribute.ToLower()))
        {
          // initialize a pointer to the name and context
          // using a pointer avoids several attempts to access the list
          DataField thisDF = dbMain[stringAttribute.ToLower()];

          if (thisDF.strPickList.Length > 0)
          {
            if (dbPickLists.ContainsKey(thisDF.strPickList.ToLower()))
            {
              sPickListName = thisDF.strPickList;
              boolSuccess = true;
            }
            else
            {
              stringError = "Attribute '" + stringAttribute + "', PickList '" + thisDF.strPickList + "' is not valid, cannot continue..";
            }
          }
          else
          {
            stringError = "Attribute '" + stringAttribute + "' PickList is undefined (blank), cannot continue..";
          }
        }
        else
        {
          stringError = "Attribute '" + stringAttribute + "' not found, cannot continue..";
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Finding Attribute '" + stringAttribute + "' PickList Name";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return boolSuccess;
    }
    /// <summary>
    /// Walks the values in order and stops at the first equal one. On success stringError carries
    /// the zero-based position instead of an error; for example, values Off, On, Auto with sValue
    /// "On" give "Index = 1".
    /// </summary>
    public bool PickListValueValid(string stringAttribute, string sPickListName, string sValue, out string stringError)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool boolSuccess = false;
      stringError = "";

      try
      {
        if (dbPickLists.ContainsKey(sPickListName.ToLower()))
        {
          // initialize a pointer to the name and context
          // using a pointer avoids several attempts to access the list
          PickList lis = dbPickLists[sPickListName.ToLower()];

          int intIndex = -1;

          foreach (string value in lis.Values)
          {
            intIndex++;
            string thisValue = value;
            // string.CompareTo uses the current culture and is case-sensitive, so "on" does not
            // match "On".
            if (thisValue.CompareTo(sValue) == 0)
            {
              stringError = "Index = " + intIndex.ToString();
              boolSuccess = true;
              break;
            }
          }

          if (!boolSuccess)
          {
            stringError = "Pick List '" + sPickListName + "' Value '" + sValue + "' not found";
          }
        }
        else
        {
          stringError = "Pick List '" + sPickListName + "' not found, cannot continue..";
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Processing Attribute '" + stringAttribute + "' Value '" + sValue + "' for PickList: " + sPickListName;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return boolSuccess;
    }
    /// <summary>
    /// Finding the value and producing its description and abbreviation are left to the PickList's
    /// DescriptionAndAbbreviationFromValue. This method only finds the list case-insensitively and
    /// turns each miss into a message.
    /// </summary>
    public bool PickListAbbreviationAndDescriptionForValue(string stringAttribute, string sPickListName, string sValue, out string stringDescription, out string stringAbbreviation, out string stringError)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool boolSuccess = false;
      stringError = string.Empty;
      stringAbbreviation = string.Empty;
      stringDescription = string.Empty;

      try
      {
        if (dbPickLists.ContainsKey(sPickListName.ToLower()))
        {
          if (dbPickLists[sPickListName.ToLower()].DescriptionAndAbbreviationFromValue(sValue, out string desc, out string abbr))
          {
            stringDescription = desc;
            stringAbbreviation = abbr;
            boolSuccess = true;
          }
          else
          {
            stringError = "Pick List '" + sPickListName + "' Value '" + sValue + "' not found, cannot continue..";
          }
        }
        else
        {
          stringError = "Pick List '" + sPickListName + "' not found, cannot continue..";
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Returning Attribute '" + stringAttribute + "' Abbr/Desc for PickList '" + sPickListName + "', Value: '" + sValue + "'";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return boolSuccess;
    }
    /// <summary>
    /// A thin wrapper on GetPickListNameForAttribute that turns its error text into warnings. A
    /// plain attribute with no pick list also logs warnings and returns false, with
    /// stringPickListName left empty.
    /// </summary>
    public bool IsAttributePickList(string stringAttribute, out string stringPickListName)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool boolSuccess = false;
      stringPickListName = "";

      try
      {
        string stringError;
        if (!GetPickListNameForAttribute(stringAttribute, out stringPickListName, out stringError))
        {
          LogFile.LogWarning(THIS_METHOD, "Unable to determine that '" + stringAttribute + "' supports PickLists:  " + stringError);
          LogFile.LogWarning(THIS_METHOD, stringError);
        }
        else
        {
          boolSuccess = true;
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Determining if Attribute '" + stringAttribute + "' is/has a PickList";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return boolSuccess;
    }
    /// <summary>
    /// Returns the name of the DataField's eDataType value. A name not in dbMain gives "UNKNOWN",
    /// and an exception gives an empty string.
    /// </summary>
    public string AttributeDataTypeDescription(string stringAttribute)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      string stringAttributeDataTypeDescription = "";

      try
      {
        if (!GetDatafieldByName(stringAttribute, out DataField dfReturned))
        {

          LogFile.LogWarning(THIS_METHOD, "Unable to determine '" + stringAttribute + "' DataType");
          stringAttributeDataTypeDescription = "UNKNOWN";
        }
        else
        {
          stringAttributeDataTypeDescription = dfReturned.eDataType.ToString();
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Determining Attribute '" + stringAttribute + "' Data Type Description";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return stringAttributeDataTypeDescription;
    }
    /// <summary>
    /// Fills a WPF ComboBox with the tag names in sorted order, leaving out tags that are only
    /// whitespace. It then selects sLastTagToActivate by setting Text; an empty name leaves Text
    /// unchanged. A null name throws inside the try and is only logged.
    /// </summary>
    public void SetTagsDisplay(ComboBox cbo, string sLastTagToActivate)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      try
      {
        cbo.Items.Clear();

        // The keys are copied before sorting so dbTags is not touched. List.Sort orders the
        // strings by the current culture.
        List<string> lsKeys = new List<string>(dbTags.Keys);
        // make it pretty
        lsKeys.Sort();

        foreach (var key in lsKeys)
        {
          if (key.Trim().Length > 0)
          {
            cbo.Items.Add(key);
          }

        }

        if (sLastTagToActivate.Length > 0)
        {
          // ensure that the list index points to our item, unless it was already selected
          cbo.Text = sLastTagToActivate;
        }

      }
      catch (Exception error)
      {
        string stringInfo = "Error Initialzing TagList display for " + cbo.Name;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
    }
    /// <summary>
    /// Gives the same sorted, whitespace-filtered tag listing as SetTagsDisplay, but for any string
    /// collection. The target is cleared first, so after an exception it may hold only some of the
    /// tags.
    /// </summary>
    public void SetTags(ICollection<string> target)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      try
      {
        target.Clear();

        List<string> lsKeys = new List<string>(dbTags.Keys);
        // make it pretty
        lsKeys.Sort();

        foreach (var key in lsKeys)
        {
          if (key.Trim().Length > 0)
          {
            target.Add(key);
          }

        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error initialing TagList display";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
    }
    /// <summary>
    /// Second load pass. It validates each attribute row, skips rows the device firmware does not
    /// support, builds a DataField and files it in every dictionary it qualifies for. dbType and
    /// dbPickLists must be filled first. A row whose name is already loaded is dropped after a
    /// warning. An unexpected exception ends the pass but keeps everything already filed.
    /// </summary>
    private void LoadDictionaryAfterParsingAllExcelRows()
    {

      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;

      // parse the CSV and initialize the Dictionary for ReadColumn
      string stringAttribute = "";
      int intAttributeCount = 0;
      int intAttributesNotLoaded = 0;
      int intAttributesSkipped = 0;
      int intAttributesTagged = 0;
      int intAttributesTagIngored = 0;

      try
      {
        // Rows with text in column 23 are handled first, ordered by that text. Rows with column 23
        // empty follow in file order. OrderBy is stable, so rows with equal column 23 text keep
        // their file order. A row shorter than 24 cells throws when enumerated, which ends the
        // pass.
        var thelines = (from x in AttributeFileLines where !string.IsNullOrEmpty(x[23]) select x);
        var misclines = (from x in AttributeFileLines where string.IsNullOrEmpty(x[23]) select x);

        foreach (var thisline in thelines.OrderBy(x => x[23]).Concat(misclines))
        {
          string stringError = "";

          // Put this after initialization to avoid the blank at the end of the array
          // we only want lines with data in them, sometimes the array can be really large because excel
          // specifies the entire worksheets as having data, despite that they only have a few hundred lines
          // Don't count empty lines; just end processing
          if (!byte.TryParse(thisline[(int)E_AttributeCSVData.INDEX_DEVICE_CLASS_ID], out byte _))
          {
            break;
          }

          intAttributeCount++;

          // Test that the Excel was saved properly
          stringAttribute = "Line #" + intAttributeCount.ToString() + ": " + string.Join(", ", thisline);

          // Rejected rows are counted in intAttributesNotLoaded; the specific reason has already
          // been logged by VerifyFieldContentForLineArray.
          if (!VerifyFieldContentForLineArray(thisline))
          {
            // send it to debugger - won't show up on diagnostic
            stringError = "  ^^ look for this error in: " + stringAttribute;
            LogFile.LogInfo(THIS_METHOD, stringError, true);

            intAttributesNotLoaded++;
            continue;
          }

          // Check the compatility of the firmware with the attribute - don't load the Attribute if it doesn't meet the Min and Max Firmware Rev requirements
          if (!clsConfig.IsAttributeFirmwareVersionCompatible(_stringDeviceFirmwareVersion, thisline[(int)E_AttributeCSVData.MINIMUM_FIRMWARE_VERSION], thisline[(int)E_AttributeCSVData.MAXIMUM_FIRMWARE_VERSION], out string stringAttributeFirmwareStatus))
          {
            // send it to debugger - won't show up on diagnostic
            stringError = "  Skipping " + thisline[(int)E_AttributeCSVData.REGISTER_ATTRIBUTE_NAME] + ": Firmware " + stringAttributeFirmwareStatus;
            LogFile.LogInfo(THIS_METHOD, stringError, true);

            intAttributesSkipped++;
            continue;
          }

          // initialize locals because we are unsure about trim() and convert() methods etc

          string stringNameNoSpaces = thisline[(int)E_AttributeCSVData.REGISTER_ATTRIBUTE_NAME];

          // The class ID is known to parse because of the test at the top of the loop. The
          // instance and attribute IDs fall back to 0 when their cells are not bytes; for example
          // "256" or a blank gives 0.
          byte intclsID = 0;
          byte.TryParse(thisline[(int)E_AttributeCSVData.INDEX_DEVICE_CLASS_ID], out intclsID);

          byte intInstanceID = 0;
          byte.TryParse(thisline[(int)E_AttributeCSVData.INDEX_CLASS_INSTANCE_ID], out intInstanceID);

          byte intAttribID = 0;
          byte.TryParse(thisline[(int)E_AttributeCSVData.INDEX_INSTANCE_ATTRIBUTE_ID], out intAttribID);

          // These three IDs are used by the subset tests below, the CIA index key and
          // GetAttributeDefinitionForStreaming.
          clsIDList cID = new clsIDList(intclsID, intInstanceID, intAttribID);

          // The upper-cased data type text must be a key in dbType. A missing key throws here, which
          // ends the whole load through the outer catch.
          AttributeDataType eDT = dbType[thisline[(int)E_AttributeCSVData.REGISTER_DATA_TYPE].ToUpper()];

          int intLn;
          // Thousands separators are removed first, so "1,024" becomes 1024; text that does not
          // parse leaves 0.
          int.TryParse(thisline[(int)E_AttributeCSVData.DATA_LENGTH].Replace(",", ""), out intLn);

          // Blank or unknown permission text does not reject the row here;
          // EnumFieldPermissionParse logs it and returns the enum default.
          AttributeFieldPermission eFP = EnumFieldPermissionParse(thisline[(int)E_AttributeCSVData.REGISTER_ACCESS].ToUpper());

          decimal decMn, decMX, decModule;
          // RANGE_MIN and RANGE_MAX drop commas before parsing, but RANGE_MODULUS does not. Any
          // value that does not parse becomes 0, so a blank range reads as 0.
          decimal.TryParse(thisline[(int)E_AttributeCSVData.RANGE_MIN].Replace(",", ""), out decMn);
          decimal.TryParse(thisline[(int)E_AttributeCSVData.RANGE_MAX].Replace(",", ""), out decMX);
          decimal.TryParse(thisline[(int)E_AttributeCSVData.RANGE_MODULUS], out decModule);

          // Only a cell that is exactly "Y" or "y" sets these flags; a blank or any other text
          // gives false.
          bool boolonInitializeOnly = (thisline[11].ToUpper() == "Y");
          bool boolOkToReadWhileMeterIsMeasuring = (thisline[13].ToUpper() == "Y");
          // For example, class 176 with attribute 104 lands in both the import/export and the
          // "all" subsets. Class 176 with attribute 106 lands in neither and goes to the elbow
          // subset instead.
          bool boolAttrIsMPC_ImportExport = intclsID == 176 && (intAttribID == 103 || intAttribID == 104 || intAttribID == 105);

          bool boolAttrIsMPC_ALL = intclsID == 176 && ((intAttribID >= 100 && intAttribID <= 105) || (intAttribID >= 107 && intAttribID <= 110));

          // ingore the addtional MPC configuration fields that we don't want/need in MPC All, Non-IE, Attribute lists
          if (!boolAttrIsMPC_ALL && clsConfig.IsAnyStringToFindInToSeach(stringNameNoSpaces.ToLower(), clsAttributeIDs.saAdditionalMPCLoggingFields))
          { boolAttrIsMPC_ALL = true; };


          bool boolAttrIsFieldCharReadWrite = intclsID == 176 && (intAttribID == 114 || intAttribID == 115);

          // Instance ID matters only for class 48; for example, 48/2/112 is not an elbow row,
          // while 48/1/112 is.
          bool boolAttrIsElbow = (intclsID == 176 && intAttribID == 106) || (intclsID == 48 && intInstanceID == 1 && (intAttribID == 112 || intAttribID == 113 || intAttribID == 114));

          bool boolAttributeFlushBetweenWeights = false;
          int intAttributeFlushBetweenWeights = 0;
          // Any nonzero integer sets the flag: "1" or "2" give true and "0" gives false. A blank
          // or non-numeric cell leaves it false.
          if (int.TryParse(thisline[18], out intAttributeFlushBetweenWeights))
          {
            boolAttributeFlushBetweenWeights = Convert.ToBoolean(intAttributeFlushBetweenWeights);
          }

          SimulationType eSimulationType;
          // Parsing ignores case. Unknown or blank text leaves default(SimulationType).
          Enum.TryParse(thisline[(int)E_AttributeCSVData.SIMULATION_TYPE], true, out eSimulationType);


          // Class IDs 8 and 9 mark auxiliary attributes regardless of instance or attribute ID.
          bool boolAux = (intclsID == 8 || intclsID == 9);

          string stringMinimumFirmware = thisline[(int)E_AttributeCSVData.MINIMUM_FIRMWARE_VERSION];
          string stringMaXimumFirmware = thisline[(int)E_AttributeCSVData.MAXIMUM_FIRMWARE_VERSION];

          string sWriteState = thisline[(int)E_AttributeCSVData.WRITE_STATE];
          string sPickList = thisline[(int)E_AttributeCSVData.PICK_LIST_COLUMN];

          PickList cPickList = null;
          // The pick list is resolved against dbPickLists, so pick lists must be loaded before
          // this method runs. sPickList is passed by ref and may be rewritten before the
          // DataField gets it.
          clsPickLists.ProcessPickList(dbPickLists, stringNameNoSpaces + "," + clsConfig.GetDescriptionForIDList(cID), ref sPickList, ref cPickList, THIS_METHOD, out List<string> lsErrors);
          // Problems reported by ProcessPickList only produce a framed warning. The row still
          // loads with whatever sPickList and cPickList that call left behind.
          if (lsErrors.Count > 0)
          {
            LogFile.LogWarning(THIS_METHOD, "********************************************************************************************");
            LogFile.LogWarning(THIS_METHOD, "");
            LogFile.LogWarning(THIS_METHOD, lsErrors.ToArray());
            LogFile.LogWarning(THIS_METHOD, "");
            LogFile.LogWarning(THIS_METHOD, "********************************************************************************************");
          }

          string sAccessLevel = thisline[(int)E_AttributeCSVData.ACCESS_LEVEL_COLUMN];
          string sTags = thisline[(int)E_AttributeCSVData.TAG_COLUMN];
          string sSimDefault = thisline[(int)E_AttributeCSVData.SIMULATION_DEFAULT];

          // Create a new DataElement from the line data
          DataField dfThisReg = new DataField(clsAccessLevels, cID,
            eDT,
            intLn,
            eFP,
            stringNameNoSpaces,
            decMn,
            decMX,
            decModule,
            boolonInitializeOnly,
            boolOkToReadWhileMeterIsMeasuring,
            boolAttrIsMPC_ImportExport,
            boolAttrIsMPC_ALL,
            boolAttrIsFieldCharReadWrite,
            boolAttrIsElbow,
            stringMinimumFirmware,
            stringMaXimumFirmware,
            sPickList,
            cPickList,
            sTags,
            sAccessLevel,
            sWriteState,
            boolAttributeFlushBetweenWeights,
            sSimDefault,
            eSimulationType,
            thisline[(int)E_AttributeCSVData.SIMULATION_RANGE],
            thisline[(int)E_AttributeCSVData.MODBUS_DATA_FORMAT]);

          // Names collide without regard to case. The first row in the sorted order wins, and the
          // later one is skipped after a warning without being counted in any summary figure.
          if (dbMain.ContainsKey(stringNameNoSpaces.ToLower()))
          {
            LogFile.LogWarning(THIS_METHOD, "Error Loading Values:");
            LogFile.LogWarning(THIS_METHOD, "Parsing < " + stringAttribute + " >");
            LogFile.LogWarning(THIS_METHOD, "Key < " + stringNameNoSpaces.ToLower() + " > is already in the dictionary");
            LogFile.LogWarning(THIS_METHOD, "Look for other cases of Key < " + stringNameNoSpaces + " >");
            continue;
          }

          // dbMain receives the entry first, and every Add below uses the same key. The subsets
          // are only filled alongside dbMain and are reset with it, so during loading a key new to
          // dbMain is also new to each subset.
          dbMain.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          if (boolonInitializeOnly)
          {
            dbInitialize.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }
          if (boolAttrIsMPC_ImportExport)
          {
            dbMPC_ImportExport.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          if (boolAttrIsMPC_ALL)
          {
            dbMPC_All.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          if (boolAttrIsFieldCharReadWrite)
          {
            dbFieldChar.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          if (boolAttrIsElbow)
          {
            dbElbow.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          if (boolOkToReadWhileMeterIsMeasuring)
          {
            dbStream.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          if (boolAux)
          {
            dbAux.Add(stringNameNoSpaces.ToLower(), dfThisReg);
          }

          // A second row with the same class, instance and attribute IDs keeps its name entry in
          // dbMain but is left out of this reverse index. GetDatafieldByCIA therefore returns the
          // first such row.
          string stringDescription = clsConfig.GetDescriptionForIDList(cID);
          if (dbAttributesByCIA.ContainsKey(stringDescription))
          {
            LogFile.LogWarning(THIS_METHOD, "Error Loading CIA Attribute DB, Reverse Lookup Disabled for this CIA:");
            LogFile.LogWarning(THIS_METHOD, "Parsing < " + stringAttribute + " >");
            LogFile.LogWarning(THIS_METHOD, "Key < " + stringDescription + " > is already in the dictionary");
            LogFile.LogWarning(THIS_METHOD, "Look for other cases of exact same CIA  that are also 'valid' in this Firmware Version..");
          }
          else
          {
            dbAttributesByCIA.Add(stringDescription, dfThisReg);
          }


          // Add to TagList Dictionary
          if (dfThisReg.saTagSets.GetUpperBound(0) > -1)
          {
            intAttributesTagged++;

            LogFile.LogInfo("Adding Tags: " + dfThisReg.strTagSets, true);

            foreach (var tag in dfThisReg.saTagSets)
            {
              // intAttributesTagIngored counts each tag use after the first. For example, two
              // attributes that both carry tags a and b give two keys, each with two DataFields,
              // and a count of 2.
              if (dbTags.ContainsKey(tag))
              {
                dbTags[tag].Add(dfThisReg);
                intAttributesTagIngored++;
              }
              else
              {
                // create new item in the taglist dictionary
                dbTags.Add(tag, new List<DataField>() { dfThisReg });
              }
            }
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error parsing line: " + stringAttribute;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }

      // The summary always runs. Its counts come from the dictionaries, so rows dropped as
      // duplicates show only as a gap between the lines read and those imported.
      LogFile.LogInfo(THIS_METHOD, "Summary:");
      LogFile.LogInfo(clsConfig.PadLead("Reading", 30) + _csvFilePath);
      LogFile.LogInfo(clsConfig.PadLead("Imported", 30) + dbMain.Keys.Count + " Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbInitialize.Keys.Count + " Initialize-Only Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbStream.Keys.Count + " Streamable Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbMPC_ImportExport.Keys.Count + " Multipoint Calibration (Import/Export) Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbMPC_All.Keys.Count + " Multipoint Calibration (All) Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbFieldChar.Keys.Count + " Field Characterization Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbElbow.Keys.Count + " Elbow Correction Attributes");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + dbTags.Keys.Count + " Unique Tags");
      LogFile.LogInfo(clsConfig.PadLead("Found", 30) + intAttributesTagged + " Attributes with Tags");
      LogFile.LogInfo(clsConfig.PadLead("Ignored", 30) + intAttributesTagIngored + " Attribute/Tag Combinations");
      LogFile.LogInfo(clsConfig.PadLead("Skipped", 30) + intAttributesSkipped + " Attributes unsupported by Firmware " + _stringDeviceFirmwareVersion);
      LogFile.LogInfo(clsConfig.PadLead("Attributes", 30) + dbAttributesByCIA.Keys.Count + " Attributes Indexed by Class/Instance/Attribute IDs");
    }

    /// <summary>
    /// Reads the workbook and runs both load passes, retrying while the file is locked and the user
    /// agrees. Row 0 of the first sheet is a header that decides whether the layout is current. The
    /// other rows of the first and second sheets become AttributeFileLines and PickListFileLines. A
    /// missing second sheet, an outdated layout or an empty pick list sheet ends the load with
    /// DatabaseFileError after a message box.
    /// </summary>
    private void ReadExcelSpreadsheetAndCreateDictionary()
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      string stringError = "";

      // Each pass of this loop is one load attempt. The IOException handler continues the loop to
      // retry, and a completed attempt leaves through the break at the end.
      while (true)
      {
        // The data type text in each row is upper-cased before lookup, so the keys must stay upper
        // case.
        dbType = new Dictionary<string, AttributeDataType>
        {
          {"UINT8",AttributeDataType.DATA_TYPE_UINT8 },
          {"UINT16",AttributeDataType.DATA_TYPE_UINT16 },
          {"UINT32", AttributeDataType.DATA_TYPE_UINT32 },
          {"UINT64", AttributeDataType.DATA_TYPE_UINT64 },
          {"INT8", AttributeDataType.DATA_TYPE_INT8 },
          {"INT16", AttributeDataType.DATA_TYPE_INT16 },
          {"INT32", AttributeDataType.DATA_TYPE_INT32 },
          {"INT64", AttributeDataType.DATA_TYPE_INT64 },
          {"F32", AttributeDataType.DATA_TYPE_F32 },
          {"F64", AttributeDataType.DATA_TYPE_F64 },
          {"BYTEARRAY", AttributeDataType.DATA_TYPE_BYTEARRAY },
          {"STRING", AttributeDataType.DATA_TYPE_STRING },
          {"TBD",AttributeDataType.DATA_TYPE_TBD }
        };

        // All dictionaries and line lists are recreated at the start of each attempt, so a retry
        // never mixes in rows from an earlier, interrupted read.
        dbMain = new Dictionary<string, DataField>();
        dbAux = new Dictionary<string, DataField>();
        dbStream = new Dictionary<string, DataField>();
        dbInitialize = new Dictionary<string, DataField>();
        dbMPC_ImportExport = new Dictionary<string, DataField>();
        dbMPC_All = new Dictionary<string, DataField>();
        dbFieldChar = new Dictionary<string, DataField>();
        dbElbow = new Dictionary<string, DataField>();
        dbAttributesByCIA = new Dictionary<string, DataField>();
        // tags are accessed by value not key in the ListForTags
        // another dictionary exists for Attribute Name to Tag
        dbTags = new Dictionary<string, List<DataField>>();

        AttributeFileLines = new List<string[]>();
        PickListFileLines = new List<string[]>();

        IsLoaded = false;

        // Set when the header row has fewer cells than Constant.AttributeDatabaseRow0CellRequired.
        // It is acted on only after all sheets have been read.
        bool IsDeprecatedFileNoColumn = false;
        try
        {
          int idxWorkSheet = -1;

          // Sheets are counted from 0. Rows of any sheet after the second are walked but never
          // stored.
          foreach (Excel.worksheet workSheet in Excel.Workbook.Worksheets(_csvFilePath))
          {
            idxWorkSheet++;

            // idx counts every row of the current sheet, so the header handling at idx 0 applies
            // only when the sheet's first row passes the two checks below.
            int idx = -1;
            // Add each line of the spreadsheet to a string[]
            foreach (Excel.Row wsRow in workSheet.Rows)
            {
              idx++;

              // These two checks run on every sheet, the pick list sheet included, and use the
              // same class ID column index. A row without that cell is skipped, and a cell reading
              // "######" ends the current sheet.
              if (wsRow.Cells[(int)E_AttributeCSVData.INDEX_DEVICE_CLASS_ID] == null)
              {
                continue;
              }

              if (string.Equals(wsRow.Cells[(int)E_AttributeCSVData.INDEX_DEVICE_CLASS_ID].Text, "######"))
              {
                break;
              }


              if (idxWorkSheet == 0)
              {
                // Sheet 0 Row 0 is the Attribute Title columns, Row 1 is the Attributes
                if (idx == 0)
                {
                  // The header row is never stored; it only decides whether the layout is current.
                  if (wsRow.Cells.Length >= Constant.AttributeDatabaseRow0CellRequired)
                  {
                    continue;
                  }

                  IsDeprecatedFileNoColumn = true;
                  continue;
                }
                else
                {
                  // Data rows of the first sheet are kept only when the class ID cell's IsAmount
                  // is true, so other rows are dropped before reaching AttributeFileLines.
                  if (!wsRow.Cells[(int)E_AttributeCSVData.INDEX_DEVICE_CLASS_ID].IsAmount)
                    continue;
                }

              }
              else if (idxWorkSheet == 1)
              {
                // Skip the first row as it is only headings
                if (idx == 0)
                  continue;
              }

              // Each cell becomes its Text, and a null cell becomes an empty string. Every stored
              // row therefore keeps its cell positions, and the column enums can index it
              // directly.
              List<string> rowDataList = new List<string>();
              foreach (Excel.Cell cell in wsRow.Cells)
              {
                if (cell != null)
                {
                  rowDataList.Add(cell.Text);
                }
                else
                {
                  rowDataList.Add("");
                }
              }

              if (idxWorkSheet == 0)
              {
                AttributeFileLines.Add(rowDataList.ToArray());
              }
              else if (idxWorkSheet == 1)
              {
                PickListFileLines.Add(rowDataList.ToArray());
              }

            }
          }

          // The outdated layout is reported only after reading finishes. The message box appears
          // first, then DatabaseFileError, which the constructor catches.
          if (IsDeprecatedFileNoColumn)
          {
            string errString = "Attribute Database Excel file: " + Environment.NewLine + Environment.NewLine + _csvFilePath + Environment.NewLine + Environment.NewLine + "Error: File content is deprecated and requires updating; no Column for  for '" + Constant.WriteaStateColumnHeadingTextRequired + "' is defined.";
            LogFile.LogWarning(THIS_METHOD, errString);
            MessageBox.Show("Error Loading Excel Attribute Database File" + Environment.NewLine + Environment.NewLine + errString, "Unable to Open Attribute Database Excel File", MessageBoxButton.OK, MessageBoxImage.Hand);

            LogFile.LogWarning(THIS_METHOD, "Cancelled.");
            throw new DatabaseFileError(errString);
          }

          // Check for the second worksheet holding the 'Pick Lists'
          if (idxWorkSheet < 1)
          {
            string errString = "Attribute Database Excel file: " + Environment.NewLine + Environment.NewLine + _csvFilePath + Environment.NewLine + Environment.NewLine + "Error: File content is deprecated and requires updating; no WorkSheet for 'Pick Lists' is defined.";
            LogFile.LogWarning(THIS_METHOD, errString);
            MessageBox.Show("Error Loading Excel Attribute Database File" + Environment.NewLine + Environment.NewLine + errString, "Error Opening Attribute Database Excel File", MessageBoxButton.OK, MessageBoxImage.Hand);

            LogFile.LogWarning(THIS_METHOD, "Cancelled.");
            throw new DatabaseFileError(errString);
          }
          else
          {
            if (PickListFileLines == null)
            {
              string errString;
              errString = "Attribute Database Excel file: " + Environment.NewLine +
                          Environment.NewLine +
                          _csvFilePath + Environment.NewLine +
                          Environment.NewLine +
                          "Error: No Picklists are defined.";
              LogFile.LogWarning(THIS_METHOD, errString);
              MessageBox.Show("Error Loading Excel Attribute Database File" + Environment.NewLine + Environment.NewLine + errString, "Error Opening Attribute Database Excel File", MessageBoxButton.OK, MessageBoxImage.Hand);

              LogFile.LogWarning(THIS_METHOD, "Cancelled.");
              throw new DatabaseFileError(errString);
            }
            else
            {
              // A second sheet holding only its heading row leaves PickListFileLines empty, and
              // that also stops the load.
              if (PickListFileLines.Count == 0)
              {
                string errString;
                errString = "Attribute Database Excel file: " + Environment.NewLine +
                            Environment.NewLine +
                            _csvFilePath + Environment.NewLine +
                            Environment.NewLine +
                            "Error: Picklist worksheet empty.";
                LogFile.LogWarning(THIS_METHOD, errString);
                MessageBox.Show("Error Loading Excel Attribute Database File" + Environment.NewLine + Environment.NewLine + errString, "Error Opening Attribute Database Excel File", MessageBoxButton.OK, MessageBoxImage.Hand);

                LogFile.LogWarning(THIS_METHOD, "Cancelled.");
                throw new DatabaseFileError(errString);
              }
            }

            // Both passes catch their own exceptions. A bad row therefore never reaches the
            // handlers below, and the attempt still counts as completed.
            LoadPickListsAfterParsingAllRows();

            LoadDictionaryAfterParsingAllExcelRows();
          }
        }
        catch (FileNotFoundException error1)
        {

          // FileNotFoundException derives from IOException, so this handler has to stay above the
          // IOException one. A missing file is reported at once, without the retry prompt.
          stringError = THIS_METHOD + ";   Attribute Database Excel file '" + _csvFilePath + "', Error: Path Not Found.";
          LogFile.LogError(THIS_METHOD, stringError, error1, false, false, false);

          throw new DatabaseFileError(stringError);
        }
        catch (IOException error1)
        {
          // Any other IOException is treated as the file being held by another process. The user
          // is asked whether to retry, and any answer other than Yes ends the load with
          // DatabaseFileError.
          LogFile.LogError(THIS_METHOD, "File '" + _csvFilePath + "' is being used by another process and cannot be loaded, please close it to continue.", error1, false, false, false);

          var ret = clsMessages.ShowFileInUseAndCannotAccessRetry_YesNo(_csvFilePath);

          if (ret.Result != Prism.Services.Dialogs.ButtonResult.Yes)
          {
            LogFile.LogWarning(THIS_METHOD, "Operator Cancelled: Unable to Open file '" + _csvFilePath + "'");
            throw new DatabaseFileError("File '" + _csvFilePath + "' being used by another process, please close.");
          }

          LogFile.LogWarning(THIS_METHOD, "Retrying...");
          continue;
        }

        // Reached only when an attempt ends without an IOException; any other exception has
        // already left the method.
        break;
      }

      // A load that completed but imported no attributes still leaves IsLoaded false.
      if (dbMain.Keys.Count > 0)
      {
        IsLoaded = true;
      }
    }

    /// <summary>
    /// Exception raised for each load failure this class reports to the user; the constructor
    /// catches it like any other exception.
    /// </summary>
    public class DatabaseFileError : Exception
    {
      public DatabaseFileError(string message) : base(message)
      {
      }
    }
    #endregion

    #region Public Methods

    // returns corresponding datafield type based on register name
    public bool GetDatafieldByName(string reg, out DataField cDataField)
    {
      // reg is lower-cased to match dbMain's keys, so "ABC" and "abc" find the same entry. There
      // is no try here, so a null reg throws to the caller.
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;

      string k = reg.ToLower();
      if (dbMain.ContainsKey(k))
      {
        // return the contents of the value for this key in the dictionary
        cDataField = dbMain[k];
        success = true;
      }
      else
      {
        cDataField = null;
      }

      return success;
    }
    /// <summary>
    /// Returns false without a lookup when cID is null or its description from
    /// clsConfig.GetDescriptionForIDList is null or empty. The key is the same description text the
    /// load used, so only the first row loaded for a given ID triple can be found.
    /// </summary>
    public bool GetDatafieldByCIA(clsIDList cID, out DataField cDataField)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool bResult = false;
      string stringDesc = "";
      cDataField = null;

      try
      {
        if (cID != null)
        {
          stringDesc = clsConfig.GetDescriptionForIDList(cID);
          if (stringDesc != null && stringDesc.Length > 0)
          {
            if (dbAttributesByCIA.ContainsKey(stringDesc))
            {
              // return the contents of the value for this key in the dictionary
              cDataField = dbAttributesByCIA[stringDesc];
              bResult = true;
            }
            else
            {
              // nothing found, no data to return
            }
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error reading CID: " + stringDesc;
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return bResult;
    }
    /// <summary>
    /// Returns the class, instance and attribute IDs as three bytes. A blank name, the literal "Do
    /// Not Record" or an unknown name all return {0, 0, 0}, which looks the same as an attribute
    /// whose IDs are 0/0/0.
    /// </summary>
    public byte[] GetAttributeDefinitionForStreaming(string sAttribute)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      // return class, instance, attribute
      byte[] clsInstAtrib = new byte[3];
      DataField regDF;
      if (sAttribute.Trim().Length > 0)
      {
        if (sAttribute != "Do Not Record")
        {
          if (GetDatafieldByName(sAttribute, out regDF))
          {
            // identify the pertinent elements only
            clsInstAtrib[0] = regDF.cIDList.ClassID;
            clsInstAtrib[1] = regDF.cIDList.InstanceID;
            clsInstAtrib[2] = regDF.cIDList.AttributeID;
          }
        }
      }
      return clsInstAtrib;
    }
    #endregion

    #region ParseRow and support functions

    /// <summary>
    /// Checks one raw attribute row before it is parsed. Columns 0, 1, 2 and 5 must be numeric, and
    /// columns 11 and 13 must be blank or Y/N. Column 6 must be a non-blank permission, and for
    /// numeric data types columns 7, 8 and 12 must be numeric when filled. Each failure logs its
    /// reason and returns false, and a row too short for an index is caught and also returns false.
    /// </summary>
    private bool VerifyFieldContentForLineArray(string[] sa)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      string stringInfo = "";
      try
      {
        bool boolGoodRow = true;

        //*---------------------------------should be a number, --------------------------------
        int[] Numeric_Only = new int[4] { 0, 1, 2, 5 };
        // The loop stops at the first non-numeric column, so only one numeric error is logged per
        // row.
        foreach (int col in Numeric_Only)
        {
          if (!clsConfig.IsNumeric(sa[col]))
          {
            boolGoodRow = false;

            // send it to debugger - won't show up on diagnostic
            stringInfo = "Numeric_Error: <" + sa[col] + "> is NOT numeric.";
            LogFile.LogInfo(THIS_METHOD, stringInfo);
            break;
          }
        }

        if (boolGoodRow)
        {
          //*-------------------------------should be "y" or "n" exactly (blank okay too)-----------------------
          int[] TrueFalse_Only = new int[2] { 11, 13 };
          // After trimming and lower-casing, IndexOfAny passes any text that contains a "y" or an
          // "n" anywhere. For example, "Y", " n " and "yes" pass, while "x" fails.
          char[] aryChars = { 'y', 'n' };
          string stringData = "";
          foreach (int col in TrueFalse_Only)
          {
            stringData = sa[col].Trim().ToLower();
            if (stringData.Length > 0)
            {
              if (stringData.IndexOfAny(aryChars) < 0)
              {
                boolGoodRow = false;

                // send it to debugger - won't show up on diagnostic
                stringInfo = "Error: <" + sa[col] + "> has invalid Y/N characters.";
                LogFile.LogInfo(THIS_METHOD, stringInfo);

                break;
              }
            }
          }
        }

        if (boolGoodRow)
        {
          //*------------------------------should be "r", "rw", "w", "s" (not blank)------------------------
          int[] Range_Column = new int[1] { 6 };
          // The accepted set matches the one EnumFieldPermissionParse uses, so a row that passes
          // here maps to a permission value. Unlike the Y/N columns, a blank cell is rejected.
          string[] aryStr = { "r", "rw", "w", "s" };
          string stringData = "";
          foreach (int col in Range_Column)
          {
            stringData = sa[col].Trim().ToLower();
            if (stringData.Length > 0)
            {
              if (!clsConfig.IsAnyStringToFindInToSeach(stringData, aryStr))
              {
                boolGoodRow = false;

                // send it to debugger - won't show up on diagnostic
                stringInfo = "Error: <" + sa[col] + "> has invalid READ/WRITE PERMISSION characters.";
                LogFile.LogInfo(THIS_METHOD, stringInfo);

                break;
              }
            }
            else
            {
              boolGoodRow = false;

              // send it to debugger - won't show up on diagnostic
              stringInfo = "Error: <" + sa[col] + "> has blank READ/WRITE PERMISSION characters.";
              LogFile.LogInfo(THIS_METHOD, stringInfo);

              break;
            }
          }
        }

        if (boolGoodRow)
        {
          //------------------------data type checks
          // uppercase and trim the input string for searching
          string upper = sa[4].ToUpper();
          AttributeDataType eDataType;

          // first check if the type exists in the dictionary
          if (!dbType.ContainsKey(upper))
          {
            boolGoodRow = false;

            // send it to debugger - won't show up on diagnostic
            stringInfo = "Error: <" + sa[4] + "> has invalid TYPE.";
            LogFile.LogInfo(THIS_METHOD, stringInfo);
          }
          else
          {
            eDataType = dbType[sa[(int)E_AttributeCSVData.REGISTER_DATA_TYPE].ToUpper()];
            // BYTEARRAY, STRING and TBD rows skip the range check, so those columns may hold any
            // text.
            if (eDataType != AttributeDataType.DATA_TYPE_BYTEARRAY && eDataType != AttributeDataType.DATA_TYPE_STRING && eDataType != AttributeDataType.DATA_TYPE_TBD)
            {
              //--------------numeric types require numeric range values
              int[] Range_Column = new int[3] { 7, 8, 12 };
              // This loop does not stop at the first bad column, so one row can log up to three
              // numeric errors.
              foreach (int col in Range_Column)
              {
                if (sa[col].Trim().ToLower().Length > 0)
                {
                  if (!clsConfig.IsNumeric(sa[col]))
                  {
                    boolGoodRow = false;

                    // send it to debugger - won't show up on diagnostic
                    stringInfo = "Numeric-Error <" + sa[col] + "> is NOT numeric (" + sa[4] + ")";
                    LogFile.LogInfo(THIS_METHOD, stringInfo);
                  }
                }
              }
            }
          }
        }
        return boolGoodRow;
      }
      catch (Exception error)
      {
        string stringLineNumber = string.Join(",", sa);
        string stringInfofo = "Error parsing line: " + stringLineNumber;
        LogFile.LogError(THIS_METHOD, stringInfofo, error, false, false, false);

        return false;
      }
    }
    #endregion


    #region Access, Write State, Tag and TAG LIST Methods

    // Parsing
    public AttributeFieldPermission EnumFieldPermissionParse(string stringToParse)
    {
      // Maps the permission cell: "s" to SERVICE_ONLY, "r" to READ_ONLY, and "w" or "rw" to
      // READ_WRITE. Blank or unmatched text only logs a warning and returns
      // default(AttributeFieldPermission).
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      AttributeFieldPermission eResult = default(AttributeFieldPermission);
      string[] saValidValues = new string[] { "r", "rw", "w", "s" };
      // uppercase and trim the input string for searchings
      string stringToFind = stringToParse.Trim().ToLower();

      // default to blank when it occurs - blank is not allowed.
      string stringError = "";
      if (stringToFind.Length > 0)
      {
        if (!clsConfig.IsAnyStringToFindInToSeach(stringToFind, saValidValues))
        {
          // return default, but show error in log file
          stringError = "Error, " + stringToParse + " is not a valid Read/Write Permission setting.";
          LogFile.LogWarning(THIS_METHOD, stringError);
        }
        else
        {
          switch (stringToFind)
          {
            case "s":
              eResult = AttributeFieldPermission.SERVICE_ONLY;
              break;
            case "r":
              eResult = AttributeFieldPermission.READ_ONLY;
              break;
            case "w":
              eResult = AttributeFieldPermission.READ_WRITE;
              break;
            case "rw":
              eResult = AttributeFieldPermission.READ_WRITE;
              break;
          }
        }
      }
      else
      {
        // must enter something for Read/Write
        stringError = stringToParse + " Error, Read/Write Permission setting is BLANK.";
        LogFile.LogWarning(THIS_METHOD, stringError);
      }
      return eResult;
    }
    #endregion

    #region Attribute List Functions
    // strings list of all DataFields
    public List<string> GetListOfAllAttributes()
    {
      // Returns a sorted copy of dbMain's keys, which are the lower-cased names rather than the
      // spelling used in the workbook.
      List<string> lsKeys = new List<string>(dbMain.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }
    // strings list of All DataFields Containing a Specific Tag
    public IEnumerable<DataField> GetDataFieldsByTag(string tag)
    {
      // The query is lazy: dbMain is scanned each time the result is enumerated, and tag equality
      // is decided by CustomStringComparer.
      return dbMain.Values.Where(x => x.saTagSets.Contains(tag, new CustomStringComparer()));
    }

    public int GetCountOfAttributesForTag(string stringTag)
    {
      // Builds the full sorted list just to count it.
      return GetListOfAttributesForTag(stringTag).Count;
    }

    /// <summary>
    /// A quick substring test on the lower-cased raw tag text rules out most attributes.
    /// clsConfig.IsAnyStringToFindInToSeach on saTagSets then confirms a listed tag. The keys
    /// returned are lower-cased and sorted, and an empty tag returns an empty list.
    /// </summary>
    public List<string> GetListOfAttributesForTag(string sTag)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      List<string> lsTarget = new List<string>();
      try
      {
        if (sTag.Length > 0)
        {
          string sTrimmed = sTag.ToLower();
          foreach (KeyValuePair<string, DataField> rdf in dbMain)
          {
            // Need to find actual tags not just "contains" because Multipoint_Write_1_Point, Multipoint_Write_1 and MultipointOriginal are separate tags despite being related.
            if (rdf.Value.strTagSets.ToLower().Contains(sTrimmed))
            {
              // It's a "Tag" contained within the CSV data
              if (clsConfig.IsAnyStringToFindInToSeach(sTrimmed, rdf.Value.saTagSets))
              {
                lsTarget.Add(rdf.Key);
              }
            }
          }
          if (lsTarget.Count > 0)
          {
            lsTarget.Sort();
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error testing for PickList Support";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return lsTarget;
    }

    /// <summary>
    /// Returns, sorted, every attribute whose lower-cased raw tag text does not contain sTag as a
    /// substring. Attributes with no tags are always included, and an empty sTag returns an empty
    /// list rather than every attribute.
    /// </summary>
    public List<string> GetListOfAttributesEXceptForTag(string sTag)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      List<string> lsTarget = new List<string>();
      try
      {
        if (sTag.Length > 0)
        {
          string sTrimmed = sTag.ToLower();
          foreach (KeyValuePair<string, DataField> rdf in dbMain)
          {
            // If it doesn't include this tag add it to the list
            if (!rdf.Value.strTagSets.ToLower().Contains(sTrimmed))
            {
              lsTarget.Add(rdf.Key);
            }
          }
          if (lsTarget.Count > 0)
          {
            lsTarget.Sort();
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error testing for PickList Support";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return lsTarget;
    }

    /// <summary>
    /// Builds a text listing of one column for every loaded attribute. When
    /// boolWithColumnlNotWithout is true it lists attributes that have a usable value; otherwise it
    /// lists those with the column empty. It also counts hidden, valid and empty attributes for the
    /// closing notes. intShownCount returns how many lines were listed, and Error is set for an
    /// unsupported column.
    /// </summary>
    public List<string> GetReportOfColumnForAllLoadedAttributes(AttributeItem eColumn, bool boolWithColumnlNotWithout, AttributeSortOrder sortOrder, out int intShownCount, out bool Error)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      List<string> lsTarget = new List<string>();
      List<string> lsErrors = new List<string>();
      intShownCount = 0;
      Error = false;


      try
      {
        // lsErrors is the list that gets returned: a banner, a heading for the column, the
        // per-attribute lines gathered in lsTarget, and closing notes.
        lsErrors.Add(new string('=', 70));
        lsErrors.Add(eColumn.ToString() + " Attributes".PadRight(50));

        if (eColumn == AttributeItem.ACCESS_LEVEL)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : USER TECH ADMIN");
        }
        else if (eColumn == AttributeItem.PICK_LIST)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : PICK LISTS");
        }
        else if (eColumn == AttributeItem.TAG_SET)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : TAG SETS");
        }
        else if (eColumn == AttributeItem.MFG_WRITE_STATE)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : WRITEABLE STATES");
        }
        else if (eColumn == AttributeItem.SIM_DEFAULT)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : SIMULATION DEFAULT VALUES");
        }
        else if (eColumn == AttributeItem.SIM_TYPE)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : SIMULATION TYPES");
        }
        else if (eColumn == AttributeItem.SIM_RANGE)
        {
          lsErrors.Add(" Attributes by C I A - NAME            : SIMULATION RANGE VALUES");
        }
        else
        {
          // An unsupported column still produces the banner and closing notes, but Error makes
          // GetListReportsOfAllAttributesByColumn report failure.
          lsErrors.Add(string.Format("UNKNOWN ATTRIBUTE COLUMN: {0}", eColumn));
          Error = true;
        }

        lsErrors.Add(new string('-', 70));

        int intDisplayedAttributes = 0;
        int intAttributesNotAccessible = 0;
        int intAttributesWithoutAccessLevel = 0;
        int intAttributesAccessLevel = 0;

        foreach (KeyValuePair<string, DataField> rdf in dbMain)
        {
          // only show the attributes that have Access Levels
          bool show = false;

          bool boolHidden = false, boolEmptyOrHidden = false, boolEmpty = false;
          string sDetails = "";
          string[] sa = new string[] { "  ", "  ", "  " };

          if (eColumn == AttributeItem.ACCESS_LEVEL)
          {
            sa = new string[] { "  ", "  ", "  " };

            // Three parsed levels make the attribute appear only in the "with" listing. All three
            // blank count in intAttributesNotAccessible with a "*" marker; otherwise the attribute
            // counts in intAttributesWithoutAccessLevel. Raw text that did not give three levels
            // is never shown. A blank raw field appears only in the "without" listing, marked "-"
            // and counted in intAttributesAccessLevel.
            if (rdf.Value.saAccessLevels.GetUpperBound(0) == 2)
            {
              // normal, unhidden access value
              if (boolWithColumnlNotWithout)
              {
                // Each level is padded to two characters so blank levels still line up; for
                // example, levels "R", "", "RW" become "R ", "  ", "RW".
                sa = new string[] { rdf.Value.saAccessLevels[0].PadRight(2, ' '), rdf.Value.saAccessLevels[1].PadRight(2, ' '), rdf.Value.saAccessLevels[2].PadRight(2, ' ') };
                show = true;

                if (string.Join(" ", sa).Trim().Length == 0)
                {
                  // Hidden Attribute
                  intAttributesNotAccessible++;

                  boolHidden = true;

                }
                else
                {
                  // Normal User Available Attribute
                  intAttributesWithoutAccessLevel++;

                  boolEmpty = true;
                }
              }
            }
            else if (rdf.Value.strAccessLevels.Trim().Length > 0)
            {
              // invalid access level
              sa = new string[] { "?!", "?!", "?!" };
              show = false;
            }
            else
            {
              if (!boolWithColumnlNotWithout)
              {
                // blank, shows only when the filter requests 'without columnl'
                sa = new string[] { "  ", "  ", "  " };
                show = true;

                boolEmptyOrHidden = true;
                intAttributesAccessLevel++;
              }
            }
          }
          else if (eColumn == AttributeItem.PICK_LIST)
          {
            sDetails = "";
            // A resolved cPickList puts the pick list name in the "with" listing. A name that did
            // not resolve is shown in neither listing, and a blank name appears only in the
            // "without" listing.
            if (rdf.Value.cPickList != null)
            {
              // Don't show if only looking for empty columns and columns of interest are blank
              if (boolWithColumnlNotWithout)
              {
                sDetails = rdf.Value.strPickList;
                show = true;

                intAttributesWithoutAccessLevel++;

                boolEmpty = true;
              }
            }
            else if (rdf.Value.strPickList.Trim().Length > 0)
            {
              sDetails = rdf.Value.strTagSets;
              show = false;
            }
            else
            {
              if (!boolWithColumnlNotWithout)
              {
                // Only add empty or with column
                sDetails = "";
                show = true;

                boolEmptyOrHidden = true;
                intAttributesAccessLevel++;
              }

            }
          }
          else if (eColumn == AttributeItem.TAG_SET)
          {
            sDetails = "";
            // A parsed tag set is shown joined with ";" in the "with" listing. Raw text that gave
            // no tags is shown in neither listing, and blank text appears only in the "without"
            // listing.
            if (rdf.Value.saTagSets.GetUpperBound(0) > -1)
            {
              // Don't show if only looking for empty columns and columns of interest are blank
              if (boolWithColumnlNotWithout)
              {
                sDetails = string.Join(";", rdf.Value.saTagSets);
                show = true;

                intAttributesWithoutAccessLevel++;

                boolEmpty = true;
              }
            }
            else if (rdf.Value.strTagSets.Trim().Length > 0)
            {
              sDetails = rdf.Value.strTagSets;
              show = false;
            }
            else
            {
              if (!boolWithColumnlNotWithout)
              {
                // Only add empty or with column
                sDetails = "";
                show = true;
                boolEmptyOrHidden = true;
                intAttributesAccessLevel++;
              }
            }
          }
          else if (eColumn == AttributeItem.MFG_WRITE_STATE)
          {
            sDetails = "";
            // A write state that does not allow all states is listed with its WriteStateFromDB
            // text. One that allows all states but has SourceErrors is shown in neither listing,
            // and the rest appear only in the "without" listing.
            if (!rdf.Value.cWriteState.AllowAllStates)
            {
              // Don't show if only looking for empty columns and columns of interest are blank
              if (boolWithColumnlNotWithout)
              {
                sDetails = rdf.Value.cWriteState.WriteStateFromDB;
                show = true;

                intAttributesWithoutAccessLevel++;

                boolEmpty = true;




              }
            }
            else if (rdf.Value.cWriteState.SourceErrors.Count > 0)
            {
              sDetails = rdf.Value.cWriteState.WriteStateFromDB;
              show = false;
            }
            else
            {
              if (!boolWithColumnlNotWithout)
              {
                // Only add empty or with column
                sDetails = "";
                show = true;

                boolEmptyOrHidden = true;
                intAttributesAccessLevel++;
              }
            }
          }
          else if (eColumn == AttributeItem.SIM_DEFAULT)
          {
            // Don't show if only looking for empty columns and columns of interest are blank
            sDetails = string.Empty;
            // A non-empty default is listed in the "with" listing, but it counts in
            // intAttributesWithoutAccessLevel only when simType is not NONE. In the "without"
            // listing every attribute is shown and counted, whether or not it has a default.
            if (!string.IsNullOrEmpty(rdf.Value.simDefault) && boolWithColumnlNotWithout)
            {
              sDetails = rdf.Value.simDefault;
              show = true;

              if (rdf.Value.simType != SimulationType.NONE)
              {
                // Writeable
                intAttributesWithoutAccessLevel++;

                boolEmpty = true;
              }
              else
              {
                boolEmpty = false;
              }
            }
            else if (!boolWithColumnlNotWithout)
            {
              // Only add empty or with column
              sDetails = "";
              show = true;
              boolEmptyOrHidden = true;

              intAttributesAccessLevel++;
            }
          }
          else if (eColumn == AttributeItem.SIM_TYPE)
          {
            // Don't show if only looking for empty columns and columns of interest are blank
            sDetails = string.Empty;
            if (rdf.Value.simType != SimulationType.NONE && boolWithColumnlNotWithout)
            {
              sDetails = rdf.Value.simType.ToString();
              show = true;

              // This condition holds whenever a default is set or the type is R. For example, type
              // R with no default and no range is still counted.
              if (!string.IsNullOrEmpty(rdf.Value.simDefault)
                 || rdf.Value.simType == SimulationType.R
                 || (rdf.Value.simType == SimulationType.R && !string.IsNullOrEmpty(rdf.Value.simRange)))
              {
                // Writeable
                intAttributesWithoutAccessLevel++;

                boolEmpty = true;
              }
            }
            else if (!boolWithColumnlNotWithout)
            {
              // Only add empty or with column
              sDetails = "";
              show = true;
              boolEmptyOrHidden = true;
              intAttributesAccessLevel++;
            }
          }
          else if (eColumn == AttributeItem.SIM_RANGE)
          {
            // Don't show if only looking for empty columns and columns of interest are blank
            sDetails = string.Empty;
            // A non-empty range counts only when simType is R. As with the other simulation
            // columns, the "without" listing shows every attribute.
            if (!string.IsNullOrEmpty(rdf.Value.simRange) && boolWithColumnlNotWithout)
            {
              sDetails = rdf.Value.simRange;
              show = true;
              if (rdf.Value.simType == SimulationType.R)
              {
                // Writeable
                intAttributesWithoutAccessLevel++;
                boolEmpty = true;

              }
            }
            else if (!boolWithColumnlNotWithout)
            {
              // Only add empty or with column
              sDetails = "";
              show = true;
              boolEmptyOrHidden = true;

              intAttributesAccessLevel++;
            }
          }
          else
          {
            sDetails = "";
            Error = true;
          }

          // Each line starts with the class, instance and attribute IDs, each padded to five
          // characters, then " - " and the workbook spelling of the name padded to 20. For
          // example, IDs 176, 1 and 104 give "176  1    104   - ".
          if (show)
          {
            intDisplayedAttributes++;

            if (eColumn == AttributeItem.ACCESS_LEVEL)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " :   "
                + sa[0].PadRight(4) + " " + sa[1].PadRight(4) + " " + sa[2].PadRight(5)
                + (boolHidden ? "*" : "")
                + (boolEmptyOrHidden ? "-" : "")
                + (boolEmpty ? "" : ""));
            }
            else if (eColumn == AttributeItem.PICK_LIST)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else if (eColumn == AttributeItem.TAG_SET)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else if (eColumn == AttributeItem.MFG_WRITE_STATE)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else if (eColumn == AttributeItem.SIM_DEFAULT)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else if (eColumn == AttributeItem.SIM_TYPE)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else if (eColumn == AttributeItem.SIM_RANGE)
            {
              lsTarget.Add(rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal.PadRight(20) + " : " + sDetails.PadRight(15) + " " + (boolEmptyOrHidden ? "-" : ""));
            }
            else
            {
              lsTarget.Add(string.Format("UNKNOWN COLUMN: {0}", eColumn));
              Error = true;
            }
          }
        }

        // When nothing was shown, a "No … Attributes Detected" line replaces the list.
        if (intDisplayedAttributes == 0)
        {
          lsErrors.Add("");
          lsErrors.Add("** No " + eColumn.ToString() + " Attributes Detected **");
        }
        else
        {
          lsErrors.AddRange(lsTarget);
        }



        intShownCount = intDisplayedAttributes;

        // Each closing note appears only when its counter is above zero, each note preceded by a
        // blank line.
        if (intAttributesNotAccessible > 0)
        {
          lsErrors.Add("");
          lsErrors.Add("** One or more Attributes (" + intAttributesNotAccessible.ToString() + ") are valid, and are hidden from all users.");
        }
        if (intAttributesWithoutAccessLevel > 0)
        {
          lsErrors.Add("");
          lsErrors.Add("++ One or more Attributes (" + intAttributesWithoutAccessLevel.ToString() + ") are valid.");
        }
        if (intAttributesAccessLevel > 0)
        {
          lsErrors.Add("");
          lsErrors.Add("-- One or more Attributes (" + intAttributesAccessLevel.ToString() + ") do not have any " + eColumn.ToString() + " defined.");
        }

        lsErrors.Add("");
        lsErrors.Add(new string('=', 70));
      }
      catch (Exception error)
      {
        string stringInfo = "Error testing for " + eColumn.ToString() + " Support";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);

        Error = true;
      }
      return lsErrors;

    }
    /// <summary>
    /// Re-checks each loaded attribute's stored raw text for one column, using clsAccessLevels,
    /// clsPickLists, clsTagSets or clsWriteState. Every attribute that fails is listed with its raw
    /// value. The simulation columns test combinations instead: a type other than NONE with no
    /// default, NONE with both a default and a range, or type R with no range.
    /// </summary>
    public List<string> GetReportOfColumnErrors(AttributeItem eColumn, out int intCountOfAttributesWithError)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      List<string> lsErrors = new List<string>();
      intCountOfAttributesWithError = 0;
      try
      {
        lsErrors.Add(new string('=', 70));
        lsErrors.Add(eColumn.ToString() + " Attribute Errors");
        lsErrors.Add(new string('-', 70));

        int intAttribsWithErrs = 0;

        foreach (KeyValuePair<string, DataField> rdf in dbMain)
        {
          // The same ID prefix as the listing report, followed by the workbook spelling of the
          // name; in error lines it is trimmed and padded to 41 with clsConfig.PadLead.
          string sDescription = rdf.Value.cIDList.ClassID.ToString().PadRight(5) + rdf.Value.cIDList.InstanceID.ToString().PadRight(5) + rdf.Value.cIDList.AttributeID.ToString().PadRight(5) + " - " + rdf.Value.strNameOriginal;
          if (eColumn == AttributeItem.ACCESS_LEVEL)
          {
            // Add empty as blank
            string stringError = rdf.Value.strAccessLevels;
            string[] strArrayAccessLevels = clsConfig.StringArrayCopy(rdf.Value.saAccessLevels, 0);
            List<string> lsProcessErrors = new List<string>();

            // Only the pass/fail result is used; the processed values and lsProcessErrors are
            // discarded.
            if (!clsAccessLevels.ProcessAccessLevel(sDescription, ref stringError, ref strArrayAccessLevels, THIS_METHOD, out lsProcessErrors))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, rdf.Value.strAccessLevels));
            }
          }
          else if (eColumn == AttributeItem.PICK_LIST)
          {
            string stringError = rdf.Value.strPickList;
            List<string> lsProcessErrors = new List<string>();
            // Process the incoming parameter into usable value and log messages for errors that occur
            PickList cPickList = null;
            if (!clsPickLists.ProcessPickList(dbPickLists, sDescription, ref stringError, ref cPickList, THIS_METHOD, out lsProcessErrors))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, rdf.Value.strPickList));
            }
          }
          else if (eColumn == AttributeItem.TAG_SET)
          {
            string stringError = rdf.Value.strTagSets;
            string[] sa = clsConfig.StringArrayCopy(rdf.Value.saTagSets, 0);
            List<string> lsProcessErrors = new List<string>();
            // Process the incoming parameter into usable value and log messages for errors that occur

            if (!clsTagSets.ProcessTagSet(sDescription, ref stringError, ref sa, THIS_METHOD, out lsProcessErrors))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, rdf.Value.strTagSets));
            }
          }
          else if (eColumn == AttributeItem.MFG_WRITE_STATE)
          {
            string stringError = rdf.Value.strWriteState;

            List<string> lsProcessErrors = new List<string>();
            // Process the incoming parameter into usable value and log messages for errors that occur
            clsWriteState cWriteState = null;

            if (!clsWriteState.ProcessWriteState(sDescription, ref stringError, ref cWriteState, THIS_METHOD, out lsProcessErrors))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, rdf.Value.strWriteState));
            }
          }
          else if (eColumn == AttributeItem.SIM_DEFAULT)
          {
            string simDefault = rdf.Value.simDefault;
            SimulationType simType = rdf.Value.simType;

            if (string.IsNullOrEmpty(simDefault) && simType != SimulationType.NONE)
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, "Required simulation default value not set"));
            }
          }
          else if (eColumn == AttributeItem.SIM_TYPE)
          {
            SimulationType simType = rdf.Value.simType;
            string simDefault = rdf.Value.simDefault;
            string simRange = rdf.Value.simRange;

            if (simType == SimulationType.NONE && !string.IsNullOrEmpty(simDefault) && !string.IsNullOrEmpty(simRange))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, "Simulation type not set, values will be ignored."));
            }
          }
          else if (eColumn == AttributeItem.SIM_RANGE)
          {
            SimulationType simType = rdf.Value.simType;
            string simRange = rdf.Value.simRange;
            if (simType == SimulationType.R && string.IsNullOrEmpty(simRange))
            {
              intAttribsWithErrs++;
              lsErrors.Add(string.Format("{0} Invalid {1} '{2}'", clsConfig.PadLead(sDescription.Trim(), 41), eColumn, "Simulation range value not set for random simulation type"));
            }
          }
          else
          {
            // An unsupported column counts once per attribute, so the reported total equals the
            // number of loaded attributes.
            intAttribsWithErrs++;
            lsErrors.Add(string.Format("UNKNOWN COLUMN {0}", eColumn));
          }

        }
        // The explanatory footer for a column is added only when at least one attribute failed.
        if (intAttribsWithErrs == 0)
        {


          lsErrors.Add("");
          lsErrors.Add("** No " + eColumn.ToString() + " Exceptions Detected **");
          lsErrors.Add("");

        }
        else
        {
          if (eColumn == AttributeItem.ACCESS_LEVEL)
          {
            lsErrors.Add("");
            lsErrors.Add("Three (3) separate 'Access Levels' are required: <blank>, R, or RW.");
            lsErrors.Add("Each AccessLevel value must be separated by a semicolon.");
            lsErrors.Add("The field must either be blank OR contain exactly two semicolons along with valid data.");
            lsErrors.Add("Valid values are <blank> or R or RW.");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.PICK_LIST)
          {
            lsErrors.Add("");
            lsErrors.Add("The PickList must be A valid PickList Name from the PickList Worksheet.");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.TAG_SET)
          {
            lsErrors.Add("");
            lsErrors.Add("Each Tag must be separated by a semicolon and must not be blank.");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.MFG_WRITE_STATE)
          {
            lsErrors.Add("");
            lsErrors.Add("Each Valid " + Constant.WriteaStateColumnHeadingTextRequired + " must be an Equality Operator and a Single Valid 8-bit State Number, or simply a Single Valid 8-bit State Number.");
            lsErrors.Add("");
            lsErrors.Add("Examples:    '>0'  '>=10'  '=20'  '<=30'  '<40'  '50'");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.SIM_DEFAULT)
          {
            lsErrors.Add("");
            lsErrors.Add("Each Valid simulation default value must have a value if the simulation type is set");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.SIM_TYPE)
          {
            lsErrors.Add("");
            lsErrors.Add("Each Valid simulation type must have a value when simulation default and range values are provided");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }
          else if (eColumn == AttributeItem.SIM_RANGE)
          {
            lsErrors.Add("");
            lsErrors.Add("Each Valid simulation range must have a value when simulation type is set to random");
            lsErrors.Add("");
            lsErrors.Add(string.Format("One or more Attributes ({0}) have an invalid {1}.", intAttribsWithErrs, eColumn));
            lsErrors.Add("");
          }



        }
        // If an exception occurs, the count stays 0 and the partial list built so far is returned.
        intCountOfAttributesWithError = intAttribsWithErrs;
        lsErrors.Add(new string('=', 70));

      }
      catch (Exception error)
      {
        string stringInfo = string.Format("Error testing for {0} Support", eColumn);
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return lsErrors;
    }
    #endregion

    #region Multipoint Calibration Attribute List Functions

    // strings list of all MPC Attributes
    // MPC Attributes used for all firmware version (current and future) as well as Diag internal code
    public List<string> GetListOfMPCAllAttributes()
    {
      List<string> lsKeys = new List<string>(dbMPC_All.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }

    // strings list of current MPC (Import/Export) Attributes
    public List<string> GetListOfMPCImportExportAttributes()
    {
      List<string> lsKeys = new List<string>(dbMPC_ImportExport.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }

    #endregion

    #region Field Characterize Attribute List Functions

    // strings list of current Field Characterize (Min protocol rate and Max Vel Adjust) Attributes
    public List<string> GetListOfFieldCharAttributes()
    {
      List<string> lsKeys = new List<string>(dbFieldChar.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }

    public List<string> GetListOfElbowAttributes()
    {
      List<string> lsKeys = new List<string>(dbElbow.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }
    #endregion
    #region Streaming DataField Functions

    // strings list of Streamable Attributes
    public List<string> GetListOfStreamingAttributes()
    {
      List<string> lsKeys = new List<string>(dbStream.Keys);
      // make it pretty
      lsKeys.Sort();
      return lsKeys;
    }

    #endregion
    #region InterCharGap
    /// <summary>
    /// A write expects 2 characters. A read expects 8 plus the attribute's intDataLength, so a data
    /// length of 4 gives 12; an unknown name gives 8.
    /// </summary>
    public int GetExpectedReadResponseCharCount(string sReg, bool boolWrite)
    {
      int intCharCount = 0;
      if (boolWrite)
      {
        intCharCount = 2;
      }
      else
      {
        //((2*3) + 1 + 1) * 2 bytes with a length 4
        //((2*3) + 1 + 1 + 1 ) * 2 bytes with a length 8 byte array
        intCharCount = 8;
        if (GetDatafieldByName(sReg, out DataField dfReg))
        {
          // add the actual data length of the requested attribute
          intCharCount += dfReg.intDataLength;
        }
      }

      return intCharCount;
    }

    #endregion
    /// <summary>
    /// Builds one combined report for cCSV, which need not be this instance. It has a section of
    /// invalid entries, then attributes with the column, then those without, each from the static
    /// helpers below. Each stage runs only if the one before succeeded; a failure logs lsErrors and
    /// returns false with lsReport empty.
    /// </summary>
    public bool GenerateAttributeColumnReport(AttributeItem eColumn, clsCSVDatabase cCSV, bool boolShellReportOutput, out List<string> lsReport, out List<string> lsErrors)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;

      lsErrors = new List<string>();
      lsReport = new List<string>();
      try
      {
        // An unloaded database only logs a warning, and the method returns false with both lists
        // empty.
        if (!cCSV.IsLoaded)
        {
          LogFile.LogWarning(THIS_METHOD, "Attribute Database is Not Loaded, Cannot continue..");
        }
        else
        {
          if (!GetListOfExceptionsOfColumns(
                eColumn,
                cCSV,
                  ref lsErrors,
                  out List<string> lsReportsOfInvalid,
                  out int intAttributesWithErrorsCount))
          {
            LogFile.LogWarning(THIS_METHOD, "Error Processing " + eColumn.ToString() + " Exceptions, Cannot continue..");
            LogFile.LogWarning(THIS_METHOD, lsErrors.ToArray());
          }
          else
          {
            if (!GetListReportsOfAllAttributesByColumn(
                eColumn,
                cCSV,
                boolWithNotWithout: true,
                  ref lsErrors,
                  out List<string> lsReportsOfWith,
                  out int intAttributesShownInListAttributesWith))
            {
              LogFile.LogWarning(THIS_METHOD, "Error Processing Attributes with " + eColumn.ToString() + ", Cannot continue..");
              LogFile.LogWarning(THIS_METHOD, lsErrors.ToArray());
            }
            else
            {
              if (!GetListReportsOfAllAttributesByColumn(
                  eColumn,
                  cCSV,
                  boolWithNotWithout: false,
                    ref lsErrors,
                    out List<string> lsReportsOfNo,
                    out int intAttributesShownInListAttributesNo))
              {
                LogFile.LogWarning(THIS_METHOD, "Error Processing Attributes without " + eColumn.ToString() + ", Cannot continue..");
                LogFile.LogWarning(THIS_METHOD, lsErrors.ToArray());
              }
              else
              {
                // The heading total adds the three section counts. For SIM_RANGE, an attribute of
                // type R with no range counts as invalid and again in the "no" section, because
                // the "without" listing shows every attribute.
                string stringArrowHeading = (intAttributesWithErrorsCount + intAttributesShownInListAttributesWith + intAttributesShownInListAttributesNo) + " Attributes Loaded: ";

                success = true;

                //#########################################################
                List<string> lsHeadingText = new List<string>()
              {
                 "" ,
                 "DIAGNOSTIC GUI " + eColumn.ToString().ToUpper() + " REPORT  -  "  + DateTime.Now.ToString()  ,
                  "" ,
                  stringArrowHeading ,
                  new string('-',stringArrowHeading.Length) ,
                  intAttributesWithErrorsCount.ToString() + " Attributes with Invalid " + eColumn.ToString() ,
                  intAttributesShownInListAttributesWith.ToString() + " Attributes with Valid " + eColumn.ToString()  ,
                  intAttributesShownInListAttributesNo.ToString() + " Attributes with No " + eColumn.ToString()  ,
                  ""
              };
                lsReport.AddRange(lsHeadingText);
                //#########################################################
                lsReport.AddRange(lsReportsOfInvalid);
                //#########################################################
                lsHeadingText = new List<string>()
                { "","" };
                lsReport.AddRange(lsHeadingText);
                lsReport.AddRange(lsReportsOfWith);
                //#########################################################

                lsHeadingText = new List<string>()
                { "","" };
                lsReport.AddRange(lsHeadingText);
                lsReport.AddRange(lsReportsOfNo);
                //#########################################################
              }

            }
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Creating " + eColumn.ToString() + " Report";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }

      return success;
    }

    /// <summary>
    /// Wraps GetReportOfColumnErrors for cCSV without touching lsErrors. It reports false only when
    /// an exception escapes, and that method normally catches its own.
    /// </summary>
    public static bool GetListOfExceptionsOfColumns(AttributeItem eColumn, clsCSVDatabase cCSV, ref List<string> lsErrors, out List<string> lsAlphaByLevel, out int intAttributesWithErrorsCount)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;
      lsAlphaByLevel = new List<string>();

      intAttributesWithErrorsCount = 0;
      try
      {
        lsAlphaByLevel = cCSV.GetReportOfColumnErrors(eColumn, out int intCountOfAttributesWithError);

        intAttributesWithErrorsCount = intCountOfAttributesWithError;
        success = true;
      }
      catch (Exception error)
      {
        string stringInfo = "Error Querying for Invalid " + eColumn.ToString() + " Report Info";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return success;
    }
    /// <summary>
    /// lsErrors is replaced with a new empty list on entry. Success requires Error to be false,
    /// which means the column is one the report supports.
    /// </summary>
    public static bool GetListReportsOfAllAttributesByColumn(AttributeItem eColumn, clsCSVDatabase cCSV, bool boolWithNotWithout, ref List<string> lsErrors, out List<string> lsNumericByCIA, out int intAttributeListedCount)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;
      lsErrors = new List<string>();
      intAttributeListedCount = 0;
      lsNumericByCIA = new List<string>();

      try
      {

        List<string> lstTarget = cCSV.GetReportOfColumnForAllLoadedAttributes(eColumn, boolWithNotWithout, AttributeSortOrder.CLASS_INSTANCE_ATTRIBUTE_NUMERIC, out int intAttributesListed, out bool Error);

        if (lstTarget.Count > 0)
        {
          lsNumericByCIA.AddRange(lstTarget);
        }

        intAttributeListedCount = intAttributesListed;

        if (!Error)
        {
          // no action for success but false - this is just a report
          success = true;
        }



      }
      catch (Exception error)
      {
        string stringInfo = "Error Querying for " + eColumn.ToString() + " Report Info";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return success;
    }

    /// <summary>
    /// Checks a list of names before streaming. A null list, an empty list, or more entries than
    /// Constant.StreamingMaximumNumberOfAttributesAllowed fail at once, with blank entries counted
    /// toward that limit. Blanks are then skipped, and the first unknown or non-streamable name
    /// fails with its reason in StreamingTestResult. Count() runs over the sequence several times,
    /// so it should be a stable collection.
    /// </summary>
    public bool ConfirmAllAttributesAreStreamable(IEnumerable<string> lsAttributesToTest, out string StreamingTestResult)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;
      StreamingTestResult = "";
      try
      {

        if (lsAttributesToTest == null)
        {
          StreamingTestResult = "Attribute List = NULL";
          return false;
        }
        if (lsAttributesToTest.Count() == 0)
        {
          StreamingTestResult = "Attribute List = Empty";
          return false;
        }

        if (lsAttributesToTest.Count() > Constant.StreamingMaximumNumberOfAttributesAllowed)
        {
          StreamingTestResult = string.Format("Count of Requested Streaming Attributes ({0}) Exceeds Maximum Number of Streaming Attributes Allowed: {1}, Cannot continue...", lsAttributesToTest.Count(), Constant.StreamingMaximumNumberOfAttributesAllowed);
          return false;
        }

        int iCountOfTestedAttributes = 0;

        foreach (string sAttrName in lsAttributesToTest)
        {
          // The wait runs once per entry, blanks included, before the entry is checked.
          clsConfig.Wait(1.0d);
          iCountOfTestedAttributes++;

          if (sAttrName.Trim().Length == 0)
          {
            // Ignore Empty Slots
            continue;
          }
          else
          {
            // The name is lower-cased here and again inside GetDatafieldByName, so any casing
            // matches.
            if (!GetDatafieldByName(sAttrName.ToLower(), out DataField currentAttrDF))
            {
              StreamingTestResult = "Attribute '" + sAttrName + "' is not a valid Attribute, Cannot verify IsStreamable, Cannot continue...";
              return false;
            }

            //There isn't any requirement to be able to view Streaming Attributes, so don't check this.
            if (!currentAttrDF.boolIsStreamable)
            {
              LogFile.LogWarning("Unable to Stream " + sAttrName + ": ");
              StreamingTestResult = currentAttrDF.strNameOriginal + ".IsStreamable is NOT DEFINED, unable to allow streaming, Cannot continue..";
              LogFile.LogWarning(StreamingTestResult);
              return false;
            }
          }
        }

        success = true;
      }
      catch (Exception error)
      {
        string stringInfo = "Error Testing IsStreamable for " + lsAttributesToTest.Count().ToString() + " Attributes";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return success;
    }

    /// <summary>
    /// Unlike the other Confirm methods, this one keeps going after a miss and collects every
    /// missing name, one per line, in AttributesExistTestResult. Blank entries, and unknown names
    /// when IgnoreMissingAttributes is set, only count as ignored. The result is true when at least
    /// one entry was tested and none failed, so a list of only blanks returns true.
    /// </summary>
    public bool ConfirmAllAttributesExist(List<string> lsAttributesToTest, bool IgnoreMissingAttributes, out string AttributesExistTestResult)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      int TestedCount = 0, FailedCount = 0, PassedCount = 0, IgnoredCount = 0;

      AttributesExistTestResult = "";
      try
      {

        if (lsAttributesToTest == null)
        {
          AttributesExistTestResult = "Attribute List = NULL";
          // Returning here skips the summary logged after the loop; the same happens for an empty
          // list.
          return false;
        }
        if (lsAttributesToTest.Count == 0)
        {
          AttributesExistTestResult = "Attribute List = Empty";
          return false;
        }

        foreach (string sAttrName in lsAttributesToTest)
        {
          // Make Diagnostic UI Responsive
          clsConfig.Wait(1.0d);
          TestedCount = TestedCount + 1;

          if (sAttrName.Trim().Length == 0)
          {
            // Ignore Empty Slots
            IgnoredCount = IgnoredCount + 1;
            continue;
          }

          if (!GetDatafieldByName(sAttrName.ToLower(), out DataField currentAttrDF))
          {
            if (IgnoreMissingAttributes)
            {
              IgnoredCount = IgnoredCount + 1;
            }
            else
            {
              string sOutput = "Attribute '" + sAttrName + "' is not in the Attribute Database for Firmware Version " + _stringDeviceFirmwareVersion;
              if (AttributesExistTestResult.Length > 0)
              {
                AttributesExistTestResult = AttributesExistTestResult + Environment.NewLine;
              }
              AttributesExistTestResult = AttributesExistTestResult + sOutput;

              LogFile.LogWarning(sOutput);
              FailedCount = FailedCount + 1;
            }
          }
          else
          {
            PassedCount = PassedCount + 1;
          }
        }
      }
      catch (Exception error)
      {
        string stringInfo = "Error Verifying All Attributes in List Exist..";
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }

      // The summary runs after the loop or after a caught exception. TestedCount includes blank
      // and ignored entries, so Tested equals Ignored plus Failed plus Valid when no exception
      // occurred.
      LogFile.LogInfo(string.Format("Verifying {0} Attributes:", lsAttributesToTest.Count));
      LogFile.LogInfo(string.Format("Tested...: {0}", TestedCount));
      LogFile.LogInfo(string.Format("Ignored..: {0}", IgnoredCount));
      LogFile.LogInfo(string.Format("Failed...: {0}", FailedCount));
      LogFile.LogInfo(string.Format("Valid....: {0}", PassedCount));
      LogFile.LogInfo(string.Format("Results..: [(Tested > 0 && Failed == 0)]: {0}", (TestedCount > 0 && FailedCount == 0)));


      if (AttributesExistTestResult.Length > 0)
      {
        LogFile.LogInfo(AttributesExistTestResult);
      }

      if (TestedCount > 0)
      {
        return FailedCount == 0;
      }

      return false;
    }

    /// <summary>
    /// Each known, non-blank name is passed to DataField.IsAttributeReadableWritableForAccessLevel,
    /// which checks read access when boolReadNotWrite is true and write access otherwise. The first
    /// refusal returns false with that DataField's message. Unknown names fail unless
    /// IgnoreMissingAttributes is set, in which case they are skipped.
    /// </summary>
    public bool ConfirmAllAttributesAreReadableWritableForAccessLevel(UserInterfaceAccessLevel eAccessLevel, bool boolReadNotWrite, IEnumerable<string> lsAttributesToTest, bool IgnoreMissingAttributes, out string stringAccessLevelResult)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;
      stringAccessLevelResult = "";
      try
      {

        if (lsAttributesToTest == null)
        {
          stringAccessLevelResult = "Attribute List = NULL";
          return false;
        }
        if (lsAttributesToTest.Count() == 0)
        {
          stringAccessLevelResult = "Attribute List = Empty";
          return false;
        }

        int iCountOfTestedAttributes = 0;

        foreach (string sAttrName in lsAttributesToTest)
        {
          clsConfig.Wait(1.0d);
          iCountOfTestedAttributes++;

          if (sAttrName.Trim().Length == 0)
          {
            // Ignore Empty Slots
            continue;
          }
          else
          {
            if (!GetDatafieldByName(sAttrName.ToLower(), out DataField currentAttrDF))
            {
              if (!IgnoreMissingAttributes)
              {
                stringAccessLevelResult = "Attribute '" + sAttrName + "' is not a valid Attribute, Cannot verify AccessLevel, Cannot continue...";
                return false;
              }
              continue;
            }

            // The DataField decides from its own parsed access levels; this method only relays the
            // first refusal and its text.
            if (!currentAttrDF.IsAttributeReadableWritableForAccessLevel(eAccessLevel, boolReadNotWrite, out string stringAccessLevel))
            {
              string stringRW = (boolReadNotWrite ? "Read()" : "Write()");
              LogFile.LogWarning("Unable to " + stringRW + " " + sAttrName + ":");
              LogFile.LogWarning(stringAccessLevel);
              stringAccessLevelResult = stringAccessLevel;
              return false;
            }
          }
        }

        success = true;
      }
      catch (Exception error)
      {
        string stringInfo = "Error Testing AccessLevels for " + lsAttributesToTest.Count() + " Attributes, AccessLevel: " + eAccessLevel.ToString();
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return success;
    }
    /// <summary>
    /// Same pattern for the manufacturing write state, through
    /// IsAttributeWritableForManufacturingState with false as its first argument. Null or empty
    /// lists set a message and fall through to return false, and a refusal is reported only in the
    /// log.
    /// </summary>
    public bool ConfirmAllAttributesAreWritableForWriteState(ManufacturingSteps CurrentWriteState, List<string> lsAttributesToTest, bool IgnoreMissingAttributes, out string WriteStateResult)
    {
      string THIS_METHOD = MethodBase.GetCurrentMethod().Name;
      bool success = false;
      WriteStateResult = "";
      try
      {

        if (lsAttributesToTest == null)
        {
          WriteStateResult = "Attribute List = NULL";
        }
        else if (lsAttributesToTest.Count == 0)
        {
          WriteStateResult = "Attribute List = Empty";
        }
        else
        {
          int iCountOfTestedAttributes = 0;

          foreach (string sAttrName in lsAttributesToTest)
          {
            clsConfig.Wait(1.0d);
            iCountOfTestedAttributes++;

            if (sAttrName.Trim().Length == 0)
            {

              continue;
            }
            else
            {
              if (!GetDatafieldByName(sAttrName.ToLower(), out DataField currentAttrDF))
              {
                if (!IgnoreMissingAttributes)
                {
                  WriteStateResult = "Attribute '" + sAttrName + "' is not a valid Attribute, Cannot verify WriteState, Cannot continue...";
                  return false;
                }
                continue;
              }

              // The first attribute that cannot be written in CurrentWriteState ends the check;
              // later names are not examined.
              if (!currentAttrDF.IsAttributeWritableForManufacturingState(false, CurrentWriteState, out string stringWriteState))
              {
                LogFile.LogWarning("Unable to Write() " + sAttrName + ":");
                LogFile.LogWarning(stringWriteState);
                return false;
              }
            }
          }

          success = true;
        }
      }
      catch (Exception error)
      {
        string stringInfo = string.Format("Error Testing WriteState for {0} Attributes, WriteState: {1}", lsAttributesToTest.Count, CurrentWriteState);
        LogFile.LogError(THIS_METHOD, stringInfo, error, false, false, false);
      }
      return success;
    }
  }
}
