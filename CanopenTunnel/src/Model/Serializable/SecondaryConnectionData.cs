/*
 * Plain data holder for the secondary connection's address string and Ethernet port, plus a
 * NodeRemap flag that defaults to false.
 */
using CanopenTunnel.Model.Enum;

namespace CanopenTunnel.Model.Serializable
{
    public class SecondaryConnectionData
    {
        public SecondaryConnectionData()
        {
        }

        public string IPAddressSecondary { get; set; }

        public EthernetPort PortSecondary { get; set; }

        public bool NodeRemap { get; set; }
    }
}
