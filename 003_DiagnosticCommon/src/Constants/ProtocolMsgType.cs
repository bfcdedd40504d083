namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Result of a protocol exchange; ERROR is 0, so an unset result reads as an error.
    /// </summary>
    public enum ProtocolMsgType
    {
        ERROR,
        NO_RESPONSE,    // NO RESPONSE TO READ OR WRITE REQUEST
        NACK,
        READ,
        WRITE_ACK,      // WRITE WAS SUCCESSFUL
        UNEXPECTED_BYTE,
        TIMEOUT,
        BAD_CHECKSUM,
        MAX_RETRIES,    // EXCEEDED MAX RETRIES WITHOUT SUCCESS OR TIMEOUT
        OUT_OF_SEQUENCE // ACK DID NOT MATCH REQUESTED READ OR WRITE ID
    }
}
