/*
 * Receive states for streamed messages, shaped like ProtocolMsgState but waiting for a MAC and a
 * read flag rather than acknowledgements.
 */
namespace Diagnostic.Common.Constants
{
    public enum StreamingMsgState
    {
        UNINITIALIZED,
        IDLE,
        BAD_BYTE_RECEIVED,
        WAIT_FOR_MAC,
        WAIT_FOR_READ_FLAG,
        WAIT_FOR_MSIZE_1_OF_1,
        WAIT_FOR_CLASS_ID,
        WAIT_FOR_INST_ID,
        WAIT_FOR_ATTR_ID,
        WAIT_FOR_PAYLOAD,
        WAIT_FOR_CHKSUM,
        COMPLETE
    }
}
