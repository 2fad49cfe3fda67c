/*
 * Maps product code numbers read from a device to display names. Unknown is 0, the default when no
 * code matches or none was read.
 */
using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    public enum GatewayProductCode
    {
        [Description("Unknown Device")]
        Unknown = 0x0000,

        [Description("E2CAN LC Gateway")]
        E2CAN_LC_Gateway = 0x2F,

        [Description("E2CAN Gateway MK2")]
        E2CAN_Gateway_MK2 = 0x35,

        [Description("Smart I/O")]
        Smart_IO = 0x3B,
    }
}
