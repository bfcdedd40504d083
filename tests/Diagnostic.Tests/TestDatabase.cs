using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Diagnostic.Common;
using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;

namespace Diagnostic.Tests
{
    /// <summary>
    /// An attribute database built in memory, its fields filled the way its loader fills them.
    /// clsCSVDatabase's constructor loads a workbook and names MessageBox (WPF), so the database
    /// is created without it.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// A loaded database holding the given fields.
        /// </summary>
        public static clsCSVDatabase Create(params DataField[] fields)
        {
            var database = (clsCSVDatabase) RuntimeHelpers.GetUninitializedObject(typeof(clsCSVDatabase));
            database.dbMain = new Dictionary<string, DataField>();
            database.dbAttributesByCIA = new Dictionary<string, DataField>();
            typeof(clsCSVDatabase).GetProperty(nameof(clsCSVDatabase.IsLoaded)).SetValue(database, true);
            foreach (var field in fields)
                Add(database, field);
            return database;
        }

        public static DataField Add(clsCSVDatabase database, DataField field)
        {
            database.dbMain.Add(field.strNameLowercase, field);
            database.dbAttributesByCIA.Add(clsConfig.GetDescriptionForIDList(field.cIDList), field);
            return field;
        }

        /// <summary>
        /// A streamable read-write field of instance 1, open at every access level, that the
        /// simulated meter answers with its simulation default.
        /// </summary>
        public static DataField Add(clsCSVDatabase database, string name, byte classId, byte attributeId, AttributeDataType dataType, int length, string simDefault, params string[] tags)
        {
            return Add(database, new DataField(name)
            {
                cIDList = new clsIDList(classId, 1, attributeId),
                eDataType = dataType,
                intDataLength = length,
                ePermission = AttributeFieldPermission.READ_WRITE,
                strAccessLevels = "",
                saTagSets = tags,
                strTagSets = string.Join(",", tags),
                boolIsStreamable = true,
                simDefault = simDefault,
                simType = SimulationType.F
            });
        }
    }
}
