using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    /// <summary>
    /// Display gives the shown label, and NONE's label is empty. Values are implicit:
    /// BOOTLOADER_SAME70 is 5 and F4600_HIGH is 12. The first five line up with DeviceAbbreviation,
    /// and add new types at the end.
    /// </summary>
    public enum DeviceType
    {
        [Display(Name = "")]
        NONE = 0,

        [Display(Name = "SYS1000")]
        SYSTEM_1000,

        [Display(Name = "MPE")]
        MAGNETIC_PLATFORM,

        [Display(Name = "COM1000")]
        COMMUNICATION_1000,

        [Display(Name = "COM")]
        COMMUNICATION_BOARD,

        [Display(Name = "E70 Bootloader")]
        BOOTLOADER_SAME70,

        [Display(Name = "SMT Bootloader")]
        BOOTLOADER_STM32,

        [Display(Name = "FT_3400")]
        FT_3400,

        [Display(Name = "FT_3500")]
        FT_3500,

        [Display(Name = "SYS40")]
        SYS40_BASE,

        [Display(Name = "SYS40 High")]
        SYS40_HIGH,

        [Display(Name = "F4600")]
        F4600_BASE,

        [Display(Name = "F4600 High")]
        F4600_HIGH,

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
        ASYMMETRIX11
    }
}
