/*
 * Connection states in display order, each with display text. Disconnected is 0 and so is the
 * default value of a new field; Unknown comes last.
 */
using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    public enum ConnectionStatus
    {
        [Description("Disconnected")]
        Disconnected = 0,

        [Description("Connecting")]
        Connecting = 1,

        [Description("Initiating")]
        Initiating = 2,

        [Description("Connected")]
        Connected = 3,

        [Description("Warning")]
        Warning = 4,

        [Description("Error")]
        Error = 5,

        [Description("Unknown State")]
        Unknown = 6,
    }
}
