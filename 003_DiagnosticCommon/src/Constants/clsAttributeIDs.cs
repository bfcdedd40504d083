using Diagnostic.Common.Data;

namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Class, instance and attribute IDs the program uses before an attribute database is loaded.
    /// </summary>
    public static class clsAttributeIDs
    {
        /// <summary>
        /// The device's MAC ID (attribute "macid"): class 3, instance 1, attribute 1. Reading it
        /// is how a port scan tells that a device answers.
        /// </summary>
        public static readonly clsIDList MacIDIDs = new clsIDList(3, 1, 1);

        /// <summary>
        /// Lower-case attribute names (or parts of names) outside class 176 that also belong to
        /// the Multipoint Calibration (All) list. None are known, so the list is empty.
        /// </summary>
        public static readonly string[] saAdditionalMPCLoggingFields = new string[0];
    }
}
