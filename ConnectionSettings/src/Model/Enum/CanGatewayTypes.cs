using System.ComponentModel;

namespace ConnectionSettings.Model.Enum
{
    /// <summary>
    /// Numbering starts at 1, so a default zero value matches no gateway model.
    /// </summary>
    public enum CanGatewayTypes
    {
        /// <summary>
        /// Brunner Elektronik E2CAN
        /// </summary>
        [Description("Brunner Elektronik E2CAN")]
        behE2Can = 1,

        /// <summary>
        /// Ixxat CAN@net
        /// </summary>
        [Description("IXXAT CAN@net")]
        ixxatCanNet = 2,

        /// <summary>
        /// Port EtherCan
        /// </summary>
        [Description("Port EtherCAN")]
        portEtherCan = 3,
    }
}
