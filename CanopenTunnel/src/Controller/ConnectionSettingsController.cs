using CanopenTunnel.Model;
using ConnectionSettings.Controller;
using ConnectionSettings.Model;
using System.Linq;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// Drives the connection settings dialog: it copies the stored settings into the dialog's
    /// snapshot and back, searches the network for gateways and assigns a found gateway to a link.
    /// </summary>
    public class ConnectionSettingsController
    {
        private ConnectionSettingsModel connectionSettingsModel;
        private UIConnSettings uiConnSettings;
        private ConnSettingsFileController connSettingsFileController;
        private GatewaySearchController gatewaySearchController;
        private GatewaySearchModel gatewaySearchModel;

        /// <summary>
        /// The gateway search is 002's, filling gatewaySearchModel.
        /// </summary>
        public ConnectionSettingsController(ConnectionSettingsModel connectionSettingsModel,
                                            UIConnSettings uiConnSettings,
                                            ConnSettingsFileController connSettingsFileController,
                                            GatewaySearchController gatewaySearchController,
                                            GatewaySearchModel gatewaySearchModel)
        {
            this.connectionSettingsModel = connectionSettingsModel;
            this.uiConnSettings = uiConnSettings;
            this.connSettingsFileController = connSettingsFileController;
            this.gatewaySearchController = gatewaySearchController;
            this.gatewaySearchModel = gatewaySearchModel;
        }

        /// <summary>
        /// Reads the settings file and shows its values in the dialog.
        /// </summary>
        public void LoadConnectionSettings()
        {
            connSettingsFileController.LoadConnectionSettings();
            CancelConnectionSettings();
        }

        /// <summary>
        /// Takes the dialog's values and saves them.
        /// </summary>
        public void ApplyConnectionSettings()
        {
            connectionSettingsModel.PrimaryIP = uiConnSettings.PrimaryIP;
            connectionSettingsModel.PrimaryPort = uiConnSettings.PrimaryPort;
            connectionSettingsModel.SecondaryIP = uiConnSettings.SecondaryIP;
            connectionSettingsModel.SecondaryPort = uiConnSettings.SecondaryPort;
            connectionSettingsModel.NodeRemap = uiConnSettings.NodeRemap;
            connSettingsFileController.ApplyConnSettings();
        }

        /// <summary>
        /// Drops the dialog's edits: the dialog shows the current settings again.
        /// </summary>
        public void CancelConnectionSettings()
        {
            uiConnSettings.PrimaryIP = connectionSettingsModel.PrimaryIP;
            uiConnSettings.PrimaryPort = connectionSettingsModel.PrimaryPort;
            uiConnSettings.SecondaryIP = connectionSettingsModel.SecondaryIP;
            uiConnSettings.SecondaryPort = connectionSettingsModel.SecondaryPort;
            uiConnSettings.NodeRemap = connectionSettingsModel.NodeRemap;
            MarkUsedGateways();
        }

        /// <summary>
        /// Runs the UDP gateway search (blocking for its timeout) and lists the gateways found.
        /// </summary>
        public void SearchGateways()
        {
            gatewaySearchController.SearchGateways();
            uiConnSettings.AvailableGateways.Clear();
            foreach (GatewaySearchEntry entry in gatewaySearchModel.FoundGateways)
            {
                uiConnSettings.AvailableGateways.Add(new AvailableGatewayModel(entry.IPAddress.ToString(), entry.GatewayType, entry.MACAddress));
            }
            MarkUsedGateways();
        }

        /// <summary>
        /// The selected gateway becomes the primary one.
        /// </summary>
        public void AssignToPrimary()
        {
            if (uiConnSettings.SelectedGateway != null)
            {
                uiConnSettings.PrimaryIP = uiConnSettings.SelectedGateway.IPAddress;
                MarkUsedGateways();
            }
        }

        /// <summary>
        /// The selected gateway becomes the secondary one.
        /// </summary>
        public void AssignToSecondary()
        {
            if (uiConnSettings.SelectedGateway != null)
            {
                uiConnSettings.SecondaryIP = uiConnSettings.SelectedGateway.IPAddress;
                MarkUsedGateways();
            }
        }

        private void MarkUsedGateways()
        {
            foreach (AvailableGatewayModel gateway in uiConnSettings.AvailableGateways.ToList())
            {
                gateway.IsUsedAsPrimary = gateway.IPAddress == uiConnSettings.PrimaryIP;
                gateway.IsUsedAsSecondary = gateway.IPAddress == uiConnSettings.SecondaryIP;
            }
        }
    }
}
