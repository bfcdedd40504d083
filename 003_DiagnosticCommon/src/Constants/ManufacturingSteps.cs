/*
 * Manufacturing progress steps with explicit values spaced by ten from 10 to 70, so a new step can
 * sit between two existing ones without renumbering; each member carries a DataAnnotations Display
 * name for showing to users.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    public enum ManufacturingSteps
    {
        /// <summary>
        /// Negative values sit below BLANK (0), so comparing by numeric value places both firmware
        /// states before every real step.
        /// </summary>
        [Display(Name = "Invalid firmware")]
        FIRMWARE_VALUE_INVALID = -2,

        [Display(Name = "Firmware not implemented")]
        NOT_IMPLEMENTED_IN_FIRMWARE = -1,

        [Display(Name = "Blank")]
        BLANK = 0,

        [Display(Name = "Pre calibration configuration")]
        PRE_CALIBRATION_CONFIGURATION = 10,

        [Display(Name = "Analog calibration")]
        ANALOG_CALIBRATION = 20,

        [Display(Name = "Zero calibration")]
        ZERO_CALIBRATION = 30,

        [Display(Name = "Flow calibration")]
        FLOW_CALIBRATION = 40,

        [Display(Name = "Flow verification")]
        FLOW_VERIFICATION = 50,

        [Display(Name = "Post calibration configuration")]
        POST_CALIBRATION_CONFIGURATION = 60,

        [Display(Name = "Final dump completed")]
        FINAL_DUMP_COMPLETE = 70,
    }
}
