/*
 * Update form: Installer (0, the default) or Patch (1).
 */
namespace Diagnostic.Common.Constants
{
    public enum UpdateType
    {
        Installer,
        Patch
    }
}
