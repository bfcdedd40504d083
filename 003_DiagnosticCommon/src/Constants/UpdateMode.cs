/*
 * Update source: Online (0, the default) or Local (1).
 */
namespace Diagnostic.Common.Constants
{
    public enum UpdateMode
    {
        Online,
        Local
    }
}
