/*
 * Holds region name strings for the main, navigation, navigation content, log, tool bar and status
 * bar areas, so every use shares one spelling.
 */
namespace DiagnosticGui.Constants;

public static class Regions
{
    public const string MAIN = "Regions.Main";

    public const string MAIN_NAV = "Regions.MainNav";

    public const string MAIN_NAV_CONTENT = "Regions.MainNavContent";

    public const string LOG = "Regions.Log";

    public const string TOOL_BAR = "Regions.ToolBar";

    public const string STATUS_BAR = "Regions.StatusBar";
}
