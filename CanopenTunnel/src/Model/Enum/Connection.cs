/*
 * Names which of the two connections something belongs to, with None as 0 when it belongs to
 * neither.
 */
using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    public enum Connection
    {
        [Description("None")]
        None = 0,

        [Description("Primary")]
        Primary = 1,

        [Description("Secondary")]
        Secondary = 2
    }
}
