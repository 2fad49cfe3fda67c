/*
 * Lists CAN bus rates; each Description holds the rate text, while the numeric values are only
 * ordinals 1–5.
 */
using System.ComponentModel;

namespace ConnectionSettings.Model.Enum
{
    public enum CanBaudrates
    {
        [Description("125")]
        BAUD_125 = 1,

        [Description("250")]
        BAUD_250 = 2,

        [Description("500")]
        BAUD_500 = 3,

        [Description("800")]
        BAUD_800 = 4,

        [Description("1000")]
        BAUD_1000 = 5,
    }
}
