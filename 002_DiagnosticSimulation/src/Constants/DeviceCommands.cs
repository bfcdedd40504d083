/*
 * Names the commands a simulated device can be given, from connecting through writing its settings
 * and simulation values.
 */
using Diagnostic.Common.Constants.Attribute;

namespace Diagnostic.Simulation.Constants
{
	[ToHex(true)]
	public enum DeviceCommands
	{
		CONNECT,
		DISCONNECT,
		IDLE,
		ERROR,
		PROCESS_DATA,
		WRITE_MAC,
		WRITE_VENDOR,
		WRITE_DEVICE_TYPE,
		WRITE_SIMULATION_VALUES
	}
}
