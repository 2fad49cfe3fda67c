/*
 * Observable holder for the Ethernet connection choices: an IP address, a predefined port, a CAN
 * gateway type, and two flags that say whether the port and gateway selections are enabled. Each
 * setter stores the value and then raises a change notification. This happens on every assignment,
 * even when the value is unchanged, so bound views and chained view-model properties read it
 * again.
 */
namespace ConnectionSettings.Model
{
    using global::ConnectionSettings.Model.Enum;


    using WpfHelper;

    public class EthernetSettingsModel : ObservableObject
    {


        /// <summary>
        /// hold ip address
        /// </summary>
        private string ipAddress;

        private CanGatewayTypes canGatewayTypes;

        /// <summary>
        /// pre defined ethernet port
        /// </summary>
        private EthernetPort _port;

        /// <summary>
        /// Gateway selection starts disabled and port selection starts enabled. SettingsModel reads
        /// and writes both flags here through its own PortEnabled and GatewayEnabled.
        /// </summary>
        private bool _gatewayEnabled = false;

        private bool _portEnabled = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public EthernetSettingsModel()
        {

        }

        public EthernetPort Port
        {
            get
            {
                return this._port;
            }
            set
            {
                this._port = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public bool PortEnabled
        {
            get
            {
                return this._portEnabled;
            }
            set
            {
                this._portEnabled = value;
                this.RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Stored as plain text: the setter does no parsing or format check, so any string,
        /// including null or empty, is kept as given.
        /// </summary>
        public string IpAddress
        {
            get => ipAddress;
            set
            {
                ipAddress = value;
                RaisePropertyChangedEvent();
            }
        }

        public CanGatewayTypes CanGatewayTypes
        {
            get => canGatewayTypes;
            set
            {
                canGatewayTypes = value;
                RaisePropertyChangedEvent();
            }
        }

        public bool GatewayEnabled
        {
            get
            {
                return this._gatewayEnabled;
            }
            set
            {
                this._gatewayEnabled = value;
                this.RaisePropertyChangedEvent();
            }
        }
    }
}
