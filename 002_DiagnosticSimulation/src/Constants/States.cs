/*
 * Lists the states a simulated device can be in; ISimulator's state controller is typed over
 * these.
 */
namespace Diagnostic.Simulation.Constants
{
	public enum States
	{
		STAND_BY,
		CONNECTED,
		DISCONNECTED,
		ERROR,
		FATAL_ERROR,
		PROCESSING_DATA,
		WAITING_FOR_NEXT_ACTION,
		WRITING_MAC,
		WRITING_VENDOR,
		WRITING_DEVICE_TYPE,
		WRITING_SIMULATION_VALUES
	}
}
