/*
 * Enumerates application states from initial and connecting through loaded, update and error.
 */
namespace DiagnosticGui.Constants;

public enum ApplicationStates
{
    INITIAL,
    STAND_BY,
    CONNECTING,
    CONNECTED,
    DISCONNECTED,
    LOADING_ATTRIBUTES,
    LOADED,
    UPDATE,
    ERROR
}
