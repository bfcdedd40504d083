/*
 * Meter kinds with explicit values; NONE is -1, so an uninitialized MeterType field holds 0, which
 * is METER_TYPE_IS_FLOWBASE rather than NONE.
 */
namespace Diagnostic.Common.Constants
{
    public enum MeterType
    {
        NONE = -1,
        METER_TYPE_IS_FLOWBASE = 0,
        METER_TYPE_IS_FLOWPLUS = 1,
        METER_TYPE_IS_FLOWCALC = 2,
        METER_TYPE_IS_BTUBASE = 3,
        METER_TYPE_IS_BTUCALC = 4,
        GAS_G4 = 5,
        ELECTRIC_E4 = 6,
        EXTERNAL_SENSOR = 7,
        WATER_E4 = 8,
        WATER_GSM = 9
    }
}
