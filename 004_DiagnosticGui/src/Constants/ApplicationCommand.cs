/*
 * Enumerates six application commands: connecting, established connection, disconnecting, idle,
 * error and attribute loading.
 */
namespace DiagnosticGui.Constants;

public enum ApplicationCommand
{
    CONNECT,
    CONNECTION_ESTABLISHED,
    DISCONNECT,
    IDLE,
    ERROR,
    LOAD_ATTRIBUTES
}
