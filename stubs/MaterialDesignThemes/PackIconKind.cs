// Stand-in for MaterialDesignThemes' PackIconKind (the MaterialDesignThemes library is not served by the package registry here): only the icon names this program uses.
namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Names of the icons the navigation menu and help screens show.
    /// </summary>
    public enum PackIconKind
    {
        About,
        Alert,
        Ampersand,
        Apps,
        ClipboardPulse,
        ElectricalOutlet,
        HelpCircle,
        LightningBolt,
        NavigationOutline,
        Pencil,
        ProgressWrench,
        Ruler,
        SetLeftRight,
        TableSearch,
        VectorCurve
    }
}
