/*
 * Holds one gateway found on the network, with its IP address, gateway type and MAC address fixed
 * at construction. Two flags mark whether it is chosen as the primary or the secondary connection,
 * and setting either flag raises a property-changed notification so bound views refresh.
 */
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class AvailableGatewayModel : ObservableObject
    {
        /// <summary>
        /// The parameters are copied straight into the read-only properties, and none of them is
        /// checked or parsed.
        /// </summary>
        public AvailableGatewayModel(string IPAdsress, string gatewayType, string MACAdress) : base(false)
        {
            IPAddress = IPAdsress;
            GatewayType = gatewayType;
            MACAddress = MACAdress;
        }
        public string IPAddress { get; }

        public string GatewayType { get; }
        public string MACAddress { get; }

        private bool isUsedAsPrimary;

        public bool IsUsedAsPrimary
        {
            get { return isUsedAsPrimary; }
            set
            {
                isUsedAsPrimary = value;
                RaisePropertyChangedEvent(nameof(IsUsedAsPrimary));
            }
        }

        private bool isUsedAsSecondary;

        public bool IsUsedAsSecondary
        {
            get { return isUsedAsSecondary; }
            set
            {
                isUsedAsSecondary = value;
                RaisePropertyChangedEvent(nameof(IsUsedAsSecondary));
            }
        }
    }
}
