using CanopenTunnel.Model.Enum;
using CanopenTunnel.ViewModel;
using System.Collections.ObjectModel;
using System.Net;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class UIConnSettings : ObservableObject
    {
        private AvailableGatewayViewModel _selectedGateway = null;

        public UIConnSettings() : base(false)
        {
            // Created once here. The settable property allows the whole collection to be replaced,
            // and such a replacement raises no notification.
            AvailableGateways = new ObservableCollection<AvailableGatewayModel>();
        }

        public ObservableCollection<AvailableGatewayModel> AvailableGateways { get; set; }
        public AvailableGatewayViewModel SelectedGateway
        {
            get
            {
                return _selectedGateway;
            }
            set
            {
                _selectedGateway = value;
                RaisePropertyChangedEvent(nameof(SelectedGateway));
            }
        }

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

        public bool IsPrimaryIPValid
        {
            get
            {
                IPAddress address;
                return IPAddress.TryParse(PrimaryIP, out address);
            }
        }

        private EthernetPort _primaryPort = EthernetPort.Port7235;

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

        public bool IsSecondaryIPValid
        {
            get
            {
                IPAddress address;
                return IPAddress.TryParse(SecondaryIP, out address);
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

        public bool IPsAreValid
        {
            get
            {
                // Both addresses must parse. One bad entry makes the pair invalid even if the
                // other parses.
                return IsPrimaryIPValid && IsSecondaryIPValid;
            }
        }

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
