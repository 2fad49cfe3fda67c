using ConnectionSettings.Model;

namespace ConnectionSettings.Controller
{
    /// <summary>
    /// Controller class that controlls the ethernet view
    /// </summary>
    public class EthernetSettingsController
    {
        /// <summary>
        /// Search requests are forwarded here; this controller runs no search of its own.
        /// </summary>
        private GatewaySearchController searchController;

        private GatewaySearchModel searchModel;

        private EthernetSettingsModel ethernetSettingsModel;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="ethernetSettingsModel"></param>
        /// <param name="searchController"></param>
        /// <param name="searchModel"></param>
        public EthernetSettingsController(EthernetSettingsModel ethernetSettingsModel, GatewaySearchController searchController, GatewaySearchModel searchModel)
        {
            this.searchController = searchController;
            this.searchModel = searchModel;
            this.ethernetSettingsModel = ethernetSettingsModel;

        }

        /// <summary>
        /// Calls GatewaySearchController.SearchGateways()
        /// </summary>
        public void SearchGateways()
        {
            // Blocks the calling thread for the whole search timeout.
            searchController.SearchGateways();
        }

    }
}
