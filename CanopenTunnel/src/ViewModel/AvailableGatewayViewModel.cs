using CanopenTunnel.Model;
using WpfHelper;

namespace CanopenTunnel.ViewModel
{
    /// <summary>
    /// ViewModel für zu verwendenden Gateways (Liste)
    /// </summary>
    public class AvailableGatewayViewModel : ObservableObject
    {
        /// <summary>
        /// Model für verfügbare Gateways
        /// </summary>
        private AvailableGatewayModel availableGatewayModel;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public AvailableGatewayViewModel(AvailableGatewayModel availableGatewayModel) : base(false)
        {
            // Only the model reference is kept, and every property reads through to it.
            this.availableGatewayModel = availableGatewayModel;

            // IsUsedAsBoth and HideSingelUsed have no model property of their own, so they are
            // registered under both source flags. Example: primary true and secondary false give
            // Both false and HideSingelUsed true. Setting secondary to true flips both.
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsPrimary), nameof(this.IsUsedAsPrimary));
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsPrimary), nameof(this.IsUsedAsBoth));
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsPrimary), nameof(this.HideSingelUsed));
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsSecondary), nameof(this.IsUsedAsSecondary));
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsSecondary), nameof(this.IsUsedAsBoth));
            AddChainedProperty(availableGatewayModel, nameof(availableGatewayModel.IsUsedAsSecondary), nameof(this.HideSingelUsed));
        }

        /// <summary>
        /// IP Adresse
        /// </summary>
        public string IPAddress
        { 
            // IPAddress, GatewayType and MACAddress are read-only and not registered in the
            // constructor, so no change notification is raised for them here.
            get { return availableGatewayModel.IPAddress; }
        }

        /// <summary>
        /// Typ des Gateways
        /// </summary>
        public string GatewayType
        {
            get { return availableGatewayModel.GatewayType; }
        }

        /// <summary>
        /// MAC-Adresse
        /// </summary>
        public string MACAddress
        {
            get { return availableGatewayModel.MACAddress; }
        }

        /// <summary>
        /// Gateway soll als Primary verwendet werden? TRUE = ja
        /// </summary>
        public bool IsUsedAsPrimary
        {
            get { return availableGatewayModel.IsUsedAsPrimary; }
            set { availableGatewayModel.IsUsedAsPrimary = value; }
        }

        /// <summary>
        /// Gateway soll als secondary verwendet werden? TRUE = ja
        /// </summary>
        public bool IsUsedAsSecondary
        {
            get { return availableGatewayModel.IsUsedAsSecondary; }
            set { availableGatewayModel.IsUsedAsSecondary = value; }
        }

        /// <summary>
        /// Gateway soll als Primary und Secondary verwendet werden? TRUE = ja
        /// </summary>
        public bool IsUsedAsBoth
        {
            get { return IsUsedAsPrimary && IsUsedAsSecondary; }
        }

        /// <summary>
        /// Hilfsproperty um in UX nur Fälle anzuzeigen, in denen das GW entweder als primary oder als secondary verwendet wird.
        /// Entspricht also !(IsUsedAsBoth)
        /// </summary>
        public bool HideSingelUsed
        {
            get { return !IsUsedAsBoth; }
        }
    }
}
