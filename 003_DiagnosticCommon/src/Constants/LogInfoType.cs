/*
 * Kind of logged content: a message, raw bytes or an error.
 */
namespace Diagnostic.Common.Constants
{
    public enum LogInfoType
    {
        MESSAGE,
        BYTES,
        ERROR
    }
}
