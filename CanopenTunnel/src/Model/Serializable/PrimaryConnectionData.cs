/*
 * Plain data holder for the primary connection's address string and Ethernet port, with public
 * setters and a parameterless constructor.
 */
using CanopenTunnel.Model.Enum;

namespace CanopenTunnel.Model.Serializable
{
    public class PrimaryConnectionData
    {
        public PrimaryConnectionData()
        {
        }

        public string IPAddressPrimary { get; set; }

        public EthernetPort PortPrimary { get; set; }
    }
}
