using ConnectionSettings.Model.Enum;
using WpfHelper;

namespace CanopenTunnel.Model
{
    /// <summary>
    /// The connection settings in use by the running links. SettingsController copies the stored
    /// settings into it before each connect; one instance is shared by both ConnectionModels.
    /// </summary>
    public class ActiveConnSettingsSnapshot : ObservableObject
    {
        private bool nodeRemap = true;

        public ActiveConnSettingsSnapshot() : base(false)
        {
        }

        public string PrimaryIP { get; set; } = "0.0.0.0";

        public CanopenTunnel.Model.Enum.EthernetPort PrimaryPort { get; set; } = CanopenTunnel.Model.Enum.EthernetPort.Port7235;

        public string SecondaryIP { get; set; } = "0.0.0.0";

        public CanopenTunnel.Model.Enum.EthernetPort SecondaryPort { get; set; } = CanopenTunnel.Model.Enum.EthernetPort.Port7235;

        /// <summary>
        /// Whether the secondary bus's nodes are remapped on the primary side; ConnectionModel
        /// follows it as IsRemapActive.
        /// </summary>
        public bool NodeRemap
        {
            get { return nodeRemap; }
            set
            {
                nodeRemap = value;
                RaisePropertyChangedEvent(nameof(NodeRemap));
            }
        }

        /// <summary>
        /// The Ethernet CAN gateway is the only supported connection type.
        /// </summary>
        public ConnectionType ConnectionType { get; set; } = ConnectionType.Ethernet;

        public CanBaudrates CanBaudrate { get; set; } = CanBaudrates.BAUD_1000;
    }
}
