using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Serializable;
using CanopenTunnel.Model.Util;
using System.IO;
using System.Xml.Serialization;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class ConnectionSettingsModel : ObservableObject
    {
        public ConnectionSettingsModel(SerializableConnectionSettings serializableConnectionSettings) : base(false)
        {
            this.SerializableConnectionSettings = serializableConnectionSettings;
        }

        public string ExecutingPath { get; set; }
        public string SettingsDirectory
        {
            get
            {
                // Path.Combine with one argument returns it unchanged, so the result is the plain
                // concatenation, for example "C:\App" becomes "C:\App\Settings\". ExecutingPath
                // must not already end in a backslash, or the separator is doubled.
                return Path.Combine(ExecutingPath + "\\Settings\\");
            }
        }
        /// <summary>
        /// Kept as given. Nothing in this class copies values between it and the observable
        /// properties.
        /// </summary>
        public SerializableConnectionSettings SerializableConnectionSettings { get; set; }

        /// <summary>
        /// Only a file name. Callers combine it with SettingsDirectory themselves.
        /// </summary>
        public string SettingsFileName { get; set; } = "ConnectionSettings.xml";

        private string _primaryIP = "0.0.0.0";
        public string PrimaryIP
        {
            get
            {
                return _primaryIP;
            }
            set
            {
                _primaryIP = value;
                RaisePropertyChangedEvent(nameof(PrimaryIP));
            }
        }

        private  EthernetPort _primaryPort = EthernetPort.Port7235;

        public EthernetPort PrimaryPort
        {
            get
            {
                return _primaryPort;
            }
            set
            {
                _primaryPort = value;
                RaisePropertyChangedEvent(nameof(PrimaryPort));
            }
        }

        private string _secondaryIP = "0.0.0.0";
        public string SecondaryIP
        {
            get
            {
                return _secondaryIP;
            }
            set
            {
                _secondaryIP = value;
                RaisePropertyChangedEvent(nameof(SecondaryIP));
            }
        }

        private EthernetPort _secondaryPort = EthernetPort.Port7235;

        public EthernetPort SecondaryPort
        {
            get
            {
                return _secondaryPort;
            }
            set
            {
                _secondaryPort = value;
                RaisePropertyChangedEvent(nameof(SecondaryPort));
            }
        }

        /// <summary>
        /// Remapping is on unless turned off, matching the default in UIConnSettings.
        /// </summary>
        private bool nodeRemap = true;

        public bool NodeRemap
        {
            get { return nodeRemap; }
            set 
            { 
                nodeRemap = value;
                RaisePropertyChangedEvent(nameof(NodeRemap));
            }
        }
    }
}
