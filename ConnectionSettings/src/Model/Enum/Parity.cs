using System.ComponentModel;

namespace ConnectionSettings.Model.Enum
{
    /// <summary>
    /// The numbering differs from System.IO.Ports.Parity, so a numeric cast picks the wrong parity.
    /// </summary>
    public enum Parity
    {
        [Description("Even")]
        even = 1,

        /// <summary>
        /// Indicates that the parity bit is set to a mark signal.
        /// </summary>
        [Description("Mark")]
        mark = 2,

        [Description("None")]
        none = 3,

        [Description("Odd")]
        odd = 4,

        [Description("Space")]
        space = 5,
    }
}
