/*
 * Byte values that flag a read request (128, 0x80) or a write request (129, 0x81).
 */
namespace Diagnostic.Common.Constants
{
    public enum ProtocolReadWriteFlag : byte
    {
        READ_FLAG = 128,
        WRITE_FLAG = 129
    }
}
