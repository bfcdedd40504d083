/*
 * Simulation kinds: NONE at 0, followed by F, R and W.
 */
namespace Diagnostic.Common.Constants
{
    public enum SimulationType
    {
        NONE,
        F,
        R,
        W
    }
}
