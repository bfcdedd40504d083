/*
 * File kinds, covering databases, recordings, exports, logs, encrypted firmware, streaming and
 * terminal scripts; values are implicit, from 0 for EXCEL_DATABASE_FILE to 16 for
 * TERMINAL_SCRIPT_FILE.
 */
namespace Diagnostic.Common.Constants
{
    public enum FileTypeEnum
    {
        EXCEL_DATABASE_FILE,
        RECORDING_FILE,
        EXPORT_FILE,
        LOG_EXPORT_BEFORE_RELOAD_FILE,
        LOG_EXPORT_BEFORE_INIT_FILE,
        FIRMWARE_ENCRYPTED_FILE,
        EXPORT_FILE_RELOAD,
        APPLICATION_LOG_FILE,
        EXCEL_FIRMWARE_DATABASE_FILE,
        MPC_EXPORT_FILE,
        FIELDCHAR_EXPORT_FILE,
        ELBOW_EXPORT_FILE,
        MPC_EXPORT_BOTH_MPC_TABLES_TO_FILE,
        RELOAD_ARCHIVE_CUSTOM_LIST,
        STREAMING_FILE,
        LIVE_ZERO_EXPORT_DATA,
        TERMINAL_SCRIPT_FILE,
    }
}
