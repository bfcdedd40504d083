namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Column indexes of the attribute sheet (sheet 0) of the attribute workbook. Columns without
    /// a member are read by number in clsCSVDatabase: 11 initialize only (Y/N), 13 streamable
    /// (Y/N), 18 flush between weights, 23 load order.
    /// </summary>
    public enum E_AttributeCSVData
    {
        INDEX_DEVICE_CLASS_ID = 0,
        INDEX_CLASS_INSTANCE_ID = 1,
        INDEX_INSTANCE_ATTRIBUTE_ID = 2,
        REGISTER_ATTRIBUTE_NAME = 3,
        REGISTER_DATA_TYPE = 4,
        DATA_LENGTH = 5,
        REGISTER_ACCESS = 6,
        RANGE_MIN = 7,
        RANGE_MAX = 8,
        MINIMUM_FIRMWARE_VERSION = 9,
        MAXIMUM_FIRMWARE_VERSION = 10,
        RANGE_MODULUS = 12,
        PICK_LIST_COLUMN = 14,
        TAG_COLUMN = 15,
        ACCESS_LEVEL_COLUMN = 16,
        WRITE_STATE = 17,
        SIMULATION_DEFAULT = 19,
        SIMULATION_TYPE = 20,
        SIMULATION_RANGE = 21,
        MODBUS_DATA_FORMAT = 22
    }
}
