/*
 * Holds group name strings for all, connected, disconnected and elbow-item UI groups.
 */
namespace DiagnosticGui.Constants;

public static class UiGroups
{
    public const string ALL = "Groups.All";

    public const string CONNECTED = "Groups.Connected";

    public const string DISCONNECTED = "Groups.Disconnected";

    public const string ELBOW_ITEMS = "Groups.ElbowItems";
}
