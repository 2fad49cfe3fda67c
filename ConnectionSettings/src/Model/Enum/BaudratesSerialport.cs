/*
 * Lists the selectable serial baud rates. The member values 1 to 13 are only indexes, and the
 * actual rate is held in each Description attribute, such as 115200 for baudRateTen. Settings
 * files store the member name.
 */
using System.ComponentModel;

namespace ConnectionSettings.Model.Enum
{
    public enum BaudratesSerialport
    {
        [Description("110")]
        baudRateOne = 1,
        [Description("300")]
        baudRateTwo = 2,
        [Description("1200")]
        baudRateThree = 3,
        [Description("2400")]
        baudRateFour = 4,
        [Description("4800")]
        baudRateFive = 5,
        [Description("9600")]
        baudRateSix = 6,
        [Description("19200")]
        baudRateSeven = 7,
        [Description("38400")]
        baudRateEight = 8,
        [Description("57600")]
        baudRateNine = 9,
        /// <summary>
        /// SerialSettingsController.SetDefaults selects this member.
        /// </summary>
        [Description("115200")]
        baudRateTen = 10,
        [Description("230400")]
        baudRateEleven = 11,
        [Description("460800")]
        baudRateTwelve = 12,
        [Description("921600")]
        baudRateThirteen = 13,

    }
}
