/*
 * Identifies device models by number, with NONE fixed at 0 and every later member numbered
 * implicitly, SYSTEM_1000 at 1 up to InsertionMidLine at 37. Only NONE has an explicit value, so
 * inserting or reordering a member shifts every later value. Each member carries a DataAnnotations
 * Display name for showing to users.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    public enum DeviceType
    {
        [Display(Name = "")]
        NONE = 0,

        /// <summary>
        /// The Display name can differ from the member name, as here and for MAGNETIC_PLATFORM
        /// (MPE) and COMMUNICATION_BOARD (COM), so showing a device needs the DisplayAttribute
        /// rather than ToString.
        /// </summary>
        [Display(Name = "SYS1000")]
        SYSTEM_1000,

        [Display(Name = "MPE")]
        MAGNETIC_PLATFORM,

        [Display(Name = "COM1000")]
        COMMUNICATION_1000,

        [Display(Name = "COM")]
        COMMUNICATION_BOARD,

        /// <summary>
        /// The two bootloader members are values 5 and 6.
        /// </summary>
        [Display(Name = "E70 Bootloader")]
        BOOTLOADER_SAME70,

        [Display(Name = "SMT Bootloader")]
        BOOTLOADER_STM32,

        [Display(Name = "FT_3400")]
        FT_3400,

        [Display(Name = "FT_3500")]
        FT_3500,

        /// <summary>
        /// Base and high variants sit in adjacent pairs: SYS40 at 9 and 10, F4600 at 11 and 12.
        /// </summary>
        [Display(Name = "SYS40")]
        SYS40_BASE,

        [Display(Name = "SYS40 High")]
        SYS40_HIGH,

        [Display(Name = "F4600")]
        F4600_BASE,

        [Display(Name = "F4600 High")]
        F4600_HIGH,

        [Display(Name = "MVP_UFM")]
        MVP_UFM,

        [Display(Name = "ULTRASONIC_ANALOG_CPL_ONLY")]
        ULTRASONIC_ANALOG_CPL_ONLY,

        [Display(Name = "ULTRASONIC_DIGITAL_CPL_ONLY")]
        ULTRASONIC_DIGITAL_CPL_ONLY,

        [Display(Name = "ULTRASONIC_ANALOG_DPL")]
        ULTRASONIC_ANALOG_DPL,

        [Display(Name = "ULTRASONIC_DIGITAL_DPL")]
        ULTRASONIC_DIGITAL_DPL,

        [Display(Name = "SONIC_IN_A_PIPE_CPL_ONLY")]
        SONIC_IN_A_PIPE_CPL_ONLY,

        [Display(Name = "SONIC_IN_A_PIPE_DPL")]
        SONIC_IN_A_PIPE_DPL,

        [Display(Name = "Sigma_8")]
        Sigma_8,

        [Display(Name = "Sigma_8_MP")]
        Sigma_8_MP,

        [Display(Name = "Sigma_8_MPE")]
        Sigma_8_MPE,

        [Display(Name = "Sigma_DSP")]
        Sigma_DSP,

        [Display(Name = "SIGMA_DSP_TEMP")]
        SIGMA_DSP_TEMP,

        [Display(Name = "Tau_8")]
        Tau_8,

        [Display(Name = "Tau_8_MP")]
        Tau_8_MP,

        [Display(Name = "Tau_10")]
        Tau_10,

        [Display(Name = "Tau_DSP")]
        Tau_DSP,

        [Display(Name = "TAU_DSP_TEMP")]
        TAU_DSP_TEMP,

        [Display(Name = "F_5500")]
        F_5500,

        [Display(Name = "Talaria")]
        Talaria,

        // The live pages read filtered electrode voltages (fmFilteredFlowVElec0/1, fmZeroAdjFlowV,
        // fmemptypipevms) on these meters in place of the signed electrode voltages.
        [Display(Name = "DD_ADMAG_SCAN")]
        DD_ADMAG_SCAN,

        [Display(Name = "DD_ADMAG_8CH")]
        DD_ADMAG_8CH,

        [Display(Name = "ASYMMETRIX21")]
        ASYMMETRIX21,

        [Display(Name = "ASYMMETRIX11")]
        ASYMMETRIX11,
        // Insertion meters: the aux input/output page lists their auxiliary channel groups.
        [Display(Name = "Insertion")]
        Insertion,
        /// <summary>
        /// Value 37, the highest; members appended after it leave every earlier value unchanged.
        /// </summary>
        [Display(Name = "Insertion MidLine")]
        InsertionMidLine
    }
}
