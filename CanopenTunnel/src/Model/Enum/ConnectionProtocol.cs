/*
 * Lists the link types; Other is 0 and so is the default, and the Description texts are for
 * display.
 */
using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    public enum ConnectionProtocol
    {
        [Description("None")]
        Other = 0,

        [Description("Ethernet")]
        Ethernet = 1,

        [Description("USB")]
        USB = 2,
    }
}
