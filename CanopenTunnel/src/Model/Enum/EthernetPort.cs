using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    /// <summary>
    /// Two selectable port numbers. The ushort base type matches the 0 to 65535 port range, and
    /// each Description is the number shown as text.
    /// </summary>
    public enum EthernetPort : ushort
    {
        [Description("7235")]
        Port7235 = 7235,

        [Description("7236")]
        Port7236 = 7236
    }
}
