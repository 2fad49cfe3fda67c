/*
 * Ranks bus load from Excellent to Poor, with None as 0 for no value; each member has a display
 * text in its Description attribute.
 */
using System.ComponentModel;

namespace CanopenTunnel.Model.Enum
{
    public enum BusLoadStatus
    {
        [Description("None")]
        None = 0,

        [Description("Excellent")]
        Excellent = 1,

        [Description("Good")]
        Good = 2,

        [Description("Acceptable")]
        Acceptable = 3,

        [Description("Poor")]
        Poor = 4,
    }
}
