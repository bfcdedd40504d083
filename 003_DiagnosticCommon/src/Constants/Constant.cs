namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Fixed values shared by the data layer and the program. Callers use it both as
    /// Constant.X and through "using static Diagnostic.Common.Constants.Constant".
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// Heading of the attribute workbook column that holds the manufacturing write state,
        /// also used as the name of that rule in messages.
        /// </summary>
        public const string WriteaStateColumnHeadingTextRequired = "Write State";

        /// <summary>
        /// A header row (sheet 0, row 0) with fewer cells than this has no write state column and
        /// marks the workbook as an old layout.
        /// </summary>
        public const int AttributeDatabaseRow0CellRequired = (int)E_AttributeCSVData.WRITE_STATE + 1;

        /// <summary>
        /// The streaming page has eight register slots, so at most eight attributes stream at once.
        /// </summary>
        public const int StreamingMaximumNumberOfAttributesAllowed = 8;

        /// <summary>
        /// Placeholder name of an empty attribute slot; it is never an attribute to read or write.
        /// </summary>
        public const string DefaultValue = "None";

        /// <summary>
        /// Attribute that holds the firmware version (keys are compared ignoring case).
        /// </summary>
        public const string FirmwareId = "FirmwareVersion";

        /// <summary>
        /// Seconds. The streaming end time carries three seconds of margin (two before the
        /// duration, one after); with no more than that left the meter stops on its own and no
        /// stop command is sent.
        /// </summary>
        public const int StreamingStopCommandTotalSecondsRemainingThreshold = 3;
    }
}
