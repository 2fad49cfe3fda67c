using System.ComponentModel;
namespace ConnectionSettings.Model.Enum
{
    /// <summary>
    /// The numbering differs from System.IO.Ports.StopBits, where OnePointFive is 3 and Two is 2. A
    /// numeric cast would mismatch them.
    /// </summary>
    public enum StopBits
    {
        /// <summary>Indicates that no stop bits are used during transmission.</summary>
        [Description("None")]
        none = 1,

        /// <summary>Indicates that one stop bit is used.</summary>
        [Description("One")]
        one = 2,

        /// <summary>
        /// Indicates that 1.5 stop bits are used.
        /// </summary>
        [Description("OnePointFive")]
        onePointFive = 3,

        /// <summary>Indicates that two stop bits are used.</summary>
        [Description("Two")]
        two = 4,
    }
}
