using Diagnostic.Common.Constants;

namespace Diagnostic.Scripts
{
    /// <summary>
    /// Helpers shared by the script API.
    /// </summary>
    internal static class ScriptUtil
    {
        /// <summary>
        /// True for the results of a successful exchange: a read answered with data or a write
        /// acknowledged.
        /// </summary>
        internal static bool ProcessMessageType(ProtocolMsgType type)
        {
            return type == ProtocolMsgType.READ || type == ProtocolMsgType.WRITE_ACK;
        }
    }
}
