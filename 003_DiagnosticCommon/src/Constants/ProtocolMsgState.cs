/*
 * States for receiving a protocol message, with one WAIT_FOR state per frame field between IDLE
 * and COMPLETE, plus UNINITIALIZED and a bad-byte state.
 */
namespace Diagnostic.Common.Constants
{
    public enum ProtocolMsgState
    {
        UNINITIALIZED,
        IDLE,
        BAD_BYTE_RECEIVED,
        WAIT_FOR_ACK,
        WAIT_FOR_ACK_OR_NACK_OR_MAC_ID,
        WAIT_FOR_RW_FLAG,
        WAIT_FOR_MSIZE_1_OF_1,
        WAIT_FOR_CLASS_ID,
        WAIT_FOR_INST_ID,
        WAIT_FOR_ATTR_ID,
        WAIT_FOR_PAYLOAD,
        WAIT_FOR_CHKSUM,
        COMPLETE
    }
}
