/*
 * Network protocol modes as single-bit values 1, 2, 4, 8 and 16, with NONE as 0, each with a
 * DataAnnotations Display name for users.
 */
using System.ComponentModel.DataAnnotations;

namespace Diagnostic.Common.Constants
{
    public enum NetworkMode
    {
        [Display(Name = "None")]
        NONE = (1 - 1),

        [Display(Name = "BACnet MS/TP")]
        BACNET_MS_TP = (1 << 0),

        [Display(Name = "BACnet TCP (N/A)")]
        BACNET_TCP_NA = (1 << 1),

        [Display(Name = "BACnet IP")]
        BACNET_IP = (1 << 2),

        [Display(Name = "Modbus RTU")]
        MODBUS_RTU = (1 << 3),

        [Display(Name = "Modbus TCP")]
        MODBUS_TCP = (1 << 4)
    }
}
