/*
 * Holds the results of a gateway search. Each found gateway is an immutable entry with its IP
 * address, type text and MAC text. The model keeps these entries in an observable collection
 * together with the index of the selected entry.
 */
namespace ConnectionSettings.Model
{
    using System.Collections.ObjectModel;
    using System.Net;

    using WpfHelper;

    /// <summary>
    /// Values are fixed at construction; the class exposes only getters.
    /// </summary>
    public class GatewaySearchEntry
    {

        private IPAddress ipAddress;
        private string gatewayType;
        private string macAddress;

        public GatewaySearchEntry(
            IPAddress ipAddress,
            string gatewayType,
            string macAddress)
        {
            this.ipAddress = ipAddress;
            this.gatewayType = gatewayType;
            this.macAddress = macAddress;
        }

        public IPAddress IPAddress => this.ipAddress;
        public string GatewayType => this.gatewayType;
        public string MACAddress => this.macAddress;

    }

    public class GatewaySearchModel : ObservableObject
    {

        ObservableCollection<GatewaySearchEntry> foundGateways;
        int selectedIndex;

        public GatewaySearchModel()
        {
            this.foundGateways = new ObservableCollection<GatewaySearchEntry>();
            // -1 is the value list controls use for no selection, so the model starts with nothing
            // selected.
            this.selectedIndex = -1;
        }


        /// <summary>
        /// Adding or removing entries is reported by the collection itself; this setter only
        /// announces replacing the whole collection.
        /// </summary>
        public ObservableCollection<GatewaySearchEntry> FoundGateways
        {
            get => this.foundGateways;
            set
            {
                this.foundGateways = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                this.selectedIndex = value;
                this.RaisePropertyChangedEvent();
            }
        }

    }
}
