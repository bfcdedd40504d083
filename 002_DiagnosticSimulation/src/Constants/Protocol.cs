/*
 * Byte codes for acknowledge, not-acknowledge and the read and write flags, plus a zero member
 * named for waiting on a reply.
 */
using Diagnostic.Common.Constants.Attribute;

namespace Diagnostic.Simulation.Constants
{
	[ToHex]
	public enum Protocol : byte
	{
		ACKNOWLEDGE = 0x06,
		NOT_ACKNOWLEDGE = 0x16,
		READ_FLAG = 0x80,
		WRITE_FLAG = 0x81,

		WAIT_FOR_ACK_OR_NACK_OR_MAC_ID = 0
	}
}
