/*
 * Device or Simulation mode; Device is 0 and therefore the default value.
 */
namespace Diagnostic.Common.Constants
{
    public enum Mode
    {
        Device,
        Simulation
    }
}
