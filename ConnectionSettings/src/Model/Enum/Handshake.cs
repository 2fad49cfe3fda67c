using System.ComponentModel;

namespace ConnectionSettings.Model.Enum
{
    /// <summary>
    /// These numbers differ from System.IO.Ports.Handshake, so map by name rather than by numeric
    /// cast. Zero is not a member.
    /// </summary>
    public enum Handshake
    {
        /// <summary>Indicates that no protocol is used.</summary>
        [Description("None")]
        none = 1,

        /// <summary>
        /// Specifies that the request-to-send circuit is used for flow control.
        /// </summary>
        [Description("RequestToSend")]
        requestToSend = 2,

        /// <summary>
        /// Specifies that both the request-to-send circuit and the XON/XOFF software
        /// flow control are used.
        /// </summary>
        [Description("RequestToSendXOnXOff")]
        requestToSendOnOff = 3,

        /// <summary>
        /// Specifies that the XON/XOFF software flow control is used.
        /// </summary>
        [Description("XOnXOff")]
        xOnXOff = 4,
    }
}
