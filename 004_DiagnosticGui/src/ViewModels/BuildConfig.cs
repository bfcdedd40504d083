/*
 * Names the four build configurations used by the view models.
 */
namespace DiagnosticGui.ViewModels
{
    enum BuildConfig
    {
        Debug,
        Developer,
        Release,
        ReleasePublic
    }
}
