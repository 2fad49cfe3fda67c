/*
 * Two selectable ports; each member's ushort value and Description equal the port number.
 */
using System.ComponentModel;
namespace ConnectionSettings.Model.Enum
{
    public enum EthernetPort : ushort
    {
        [Description("7235")]
        Port7235 = 7235,

        [Description("7236")]
        Port7236 = 7236,
    }
}
