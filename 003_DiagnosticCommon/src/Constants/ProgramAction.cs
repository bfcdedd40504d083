/*
 * Application activity stages, STARTUP (0) through DEVICE_CONNECTION (5), in declaration order.
 */
namespace Diagnostic.Common.Constants
{
    public enum ProgramAction
    {
        STARTUP,
        LOADING_MAIN_WINDOW,
        USER_INTERFACE_READY,
        PARSING_FOR_COMMAND_LINE,
        USER_LOGIN,
        DEVICE_CONNECTION,
    }
}
