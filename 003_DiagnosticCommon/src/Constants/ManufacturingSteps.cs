using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Steps are spaced by 10 and set to explicit values, so an ordered compare gives the
    /// production order; the negative values are errors, not steps.
    /// </summary>
    public enum ManufacturingSteps
    {
        /// <summary>
        /// Values below zero record firmware conditions rather than progress; a check such as "step
        /// &gt;= X" treats them as earlier than BLANK.
        /// </summary>
        [Display(Name = "Invalid firmware", ResourceType = typeof(ManufacturingSteps))]
        FIRMWARE_VALUE_INVALID = -2,

        [Display(Name = "Firmware not implemented", ResourceType = typeof(ManufacturingSteps))]
        NOT_IMPLEMENTED_IN_FIRMWARE = -1,

        /// <summary>
        /// BLANK is 0, the default for an unset field, so an uninitialized value reads as no step
        /// done.
        /// </summary>
        [Display(Name = "Blank", ResourceType = typeof(ManufacturingSteps))]
        BLANK = 0,

        [Display(Name = "Pre calibration configuration", ResourceType = typeof(ManufacturingSteps))]
        PRE_CALIBRATION_CONFIGURATION = 10,

        [Display(Name = "Analog calibration", ResourceType = typeof(ManufacturingSteps))]
        ANALOG_CALIBRATION = 20,

        [Display(Name = "Zero calibration", ResourceType = typeof(ManufacturingSteps))]
        ZERO_CALIBRATION = 30,

        [Display(Name = "Flow calibration", ResourceType = typeof(ManufacturingSteps))]
        FLOW_CALIBRATION = 40,

        [Display(Name = "Flow verification", ResourceType = typeof(ManufacturingSteps))]
        FLOW_VERIFICATION = 50,

        [Display(Name = "Post calibration configuration", ResourceType = typeof(ManufacturingSteps))]
        POST_CALIBRATION_CONFIGURATION = 60,

        /// <summary>
        /// Highest step; a later step added here needs a value above 70 to keep the order.
        /// </summary>
        [Display(Name = "Final dump completed", ResourceType = typeof(ManufacturingSteps))]
        FINAL_DUMP_COMPLETE = 70,
    }
}
