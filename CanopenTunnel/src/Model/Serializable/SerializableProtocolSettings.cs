/*
 * Per-connection forwarding switches for nine protocol groups, held as plain boolean properties.
 * PDO, both SDO directions and NMT start enabled, and the other five start disabled, which matches
 * ResetApplicationSettings in the settings controller.
 */
namespace CanopenTunnel.Model.Serializable
{
    public class SerializableProtocolSettings
    {
        public SerializableProtocolSettings()
        {
        }

        /// <summary>
        /// Property initializers also run during XML deserialization, so when an element is missing
        /// from the file this property keeps true rather than false.
        /// </summary>
        public bool PrimaryConnectionPDOForwarding { get; set; } = true;

        public bool PrimaryConnectionSDOCsForwarding { get; set; } = true;

        public bool PrimaryConnectionSDOScForwarding { get; set; } = true;

        public bool PrimaryConnectionNMTForwarding { get; set; } = true;

        public bool PrimaryConnectionEMCYForwarding { get; set; }

        public bool PrimaryConnectionSRDOForwarding { get; set; }

        public bool PrimaryConnectionNCPForwarding { get; set; }

        public bool PrimaryConnectionECForwarding { get; set; }

        public bool PrimaryConnectionLSSForwarding { get; set; }

        public bool SecondaryConnectionPDOForwarding { get; set; } = true;

        public bool SecondaryConnectionSDOCsForwarding { get; set; } = true;

        public bool SecondaryConnectionSDOScForwarding { get; set; } = true;

        public bool SecondaryConnectionNMTForwarding { get; set; } = true;

        public bool SecondaryConnectionEMCYForwarding { get; set; }

        public bool SecondaryConnectionSRDOForwarding { get; set; }

        public bool SecondaryConnectionNCPForwarding { get; set; }

        public bool SecondaryConnectionECForwarding { get; set; }

        public bool SecondaryConnectionLSSForwarding { get; set; }
    }
}
