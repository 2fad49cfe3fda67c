/*
 * Observable state for one gateway connection, read by the communication code and the UI. It holds
 * the CanOpen transport, the connection status, device identity read from the gateway, the visible
 * nodes, traffic counters, ping statistics and bus-load data. Most setters raise property-changed
 * notifications, and changing ConnectionStatus or CanOpen also notifies the properties derived
 * from them so bindings stay in step. Protocol reads the transport under CanOpenLockObject, while
 * the CanOpen setter assigns without taking that lock. A PDO drop table with one flag per 11-bit
 * CAN identifier sits beside the bus-load limits.
 */
using VelbeFen.Communication;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using WpfHelper;
using static CanopenTunnel.Model.PingObject;

namespace CanopenTunnel.Model
{
    public class ConnectionModel : ObservableObject
    {
        #region Fields
        /// <summary>
        /// Can be null, for example before a transport exists. Protocol checks for null under the
        /// lock and falls back to Other.
        /// </summary>
        private CanOpen _CanOpen;
        #endregion Fields

        /// <summary>
        ///  Unassigned NodeId of Gateway
        /// </summary>
        public const int UnassignedNodeId = 0xFF;
        public const int SlaveNodeIdMin = 1;

        /// <summary>
        /// Valid NodeID of Gateway
        /// </summary>
        public const int GatewayNodeIdMin = 120;
        /// <summary>
        /// Together with GatewayNodeIdMin this gives the inclusive range 120 to 126 that
        /// IsValidGatewayNodeId accepts.
        /// </summary>
        public const int GatewayNodeIdMax = 126;
        /// <summary>
        /// Starts at UnassignedNodeId (0xFF = 255). That value lies outside 120 to 126, so
        /// IsValidGatewayNodeId reports false until a real node id is stored.
        /// </summary>
        public int GatewayNodeId { get; set; }

        /// <summary>
        /// Starts Disconnected, with no gateway node id and an empty visible-node list. The chained
        /// properties make a ProductCode change also notify IsMk2Gateway, and a NodeRemap change on
        /// the snapshot notify IsRemapActive.
        /// </summary>
        public ConnectionModel(VelbeFen.Communication.CanOpen CanOpen, ActiveConnSettingsSnapshot activeConnSettingsSnapshot, Enum.Connection connection) : base(false)
        {
            _CanOpen = CanOpen;
            // Created before any other member can read Protocol, which locks on it.
            CanOpenLockObject = new object();
            this.ActiveConnSettingsSnapshot = activeConnSettingsSnapshot;
            Connection = connection;
            ConnectionStatus = ConnectionStatus.Disconnected;
            GatewayNodeId = UnassignedNodeId;
            _visibleNodes = new List<int>();

            AddChainedProperty(this, nameof(ProductCode), nameof(IsMk2Gateway));
            AddChainedProperty(activeConnSettingsSnapshot, nameof(ActiveConnSettingsSnapshot.NodeRemap), nameof(IsRemapActive));

            _pingTimes = new List<long>();
            // Throttling starts off, and every entry of the drop table starts false, so no PDO is
            // marked for dropping.
            PdoThrottleActive = false;
            // One drop flag per 11-bit CAN ID, 0 to 0x7FF.
            PdoThrottleDropPdo = new bool[0x800];
        }

        /// <summary>
        /// Only the constructor assigns this, so the same lock instance is used for the life of the
        /// model.
        /// </summary>
        public object CanOpenLockObject { get; private set; }
        public VelbeFen.Communication.CanOpen CanOpen
        {
            get
            {                
                    return _CanOpen;                
            }
            // Protocol is also notified because its value is derived from the transport's protocol
            // type.
            set
            {
                _CanOpen = value;
                RaisePropertyChangedEvent(nameof(CanOpen));
                RaisePropertyChangedEvent(nameof(Protocol));
            }
        }

        public ActiveConnSettingsSnapshot ActiveConnSettingsSnapshot { get; set; }
        /// <summary>
        /// Reads through the snapshot object, so it always reflects the snapshot's current
        /// NodeRemap. Its notification comes from the chain registered in the constructor.
        /// </summary>
        public bool IsRemapActive
        {
            get
            {
                return this.ActiveConnSettingsSnapshot.NodeRemap;
            }
        }

        private string _ip;
        /// <summary>
        /// The IP address of the Ethernet device
        /// </summary>
        public string IP 
        { 
            get
            {
                // Returns "N/A" for both null and empty, so this getter never yields an empty
                // string. Callers wanting to know whether an address is set cannot test for empty
                // here.
                if (String.IsNullOrEmpty(_ip))
                {
                    return "N/A";
                }
                else
                {
                    return _ip;
                }
            }
            set
            {
                _ip = value;
                RaisePropertyChangedEvent(nameof(IP));
            } 
        }

        private ushort _port;
        public ushort Port 
        {
            get
            {
                return _port;                
            }
            set
            {
                _port = value;
                RaisePropertyChangedEvent(nameof(Port));
            }
        }

        /// <summary>
        /// Maps the transport type to a UI protocol: CanOverHid gives USB, CanOverHorch gives
        /// Ethernet, and CanOverBep2, any other type or a null transport give Other.
        /// </summary>
        public ConnectionProtocol Protocol
        {
            get
            {
                ConnectionProtocol ret = ConnectionProtocol.Other;

                lock (CanOpenLockObject)
                {
                    if (this.CanOpen != null)
                    {     
                        switch (this.CanOpen.CanProtocolType)
                        {
                            case CanTransportProtocolType.CanOverHid:
                                ret = ConnectionProtocol.USB;
                                break;
                            case CanTransportProtocolType.CanOverHorch:
                                ret = ConnectionProtocol.Ethernet;
                                break;
                            case CanTransportProtocolType.CanOverBep2:
                            default:
                                ret = ConnectionProtocol.Other;
                                break;
                        }                        
                    }
                }

                return ret;
            }
        }

        private Enum.Connection connection;
        public Enum.Connection Connection 
        {
            get
            {
                return connection;
            }
            private set
            {
                connection = value;
                RaisePropertyChangedEvent(nameof(Connection));
            }
        }

        private ConnectionStatus _connectionStatus;
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            // Every boolean view of the status that has a setter-side notification is raised here,
            // so bindings to Connected, Disconnected and the others update together with
            // ConnectionStatus.
            set
            {
                _connectionStatus = value;
                RaisePropertyChangedEvent(nameof(ConnectionStatus));
                RaisePropertyChangedEvent(nameof(Connected));
                RaisePropertyChangedEvent(nameof(Disconnected));
                RaisePropertyChangedEvent(nameof(Connecting));
                RaisePropertyChangedEvent(nameof(ConnectionError));
                RaisePropertyChangedEvent(nameof(ConnectionWarning));
                RaisePropertyChangedEvent(nameof(ConnectedOrWarning));
                
            }
        }

        public bool Connected
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Connected);
            }
        }

        public bool Initiating
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Initiating);
            }
        }

        public bool Disconnected
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Disconnected);
            }
        }

        public bool Connecting
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Connecting);
            }
        }

        public bool ConnectionError
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Error);
            }
        }

        public bool ConnectionWarning
        {
            get
            {
                return (ConnectionStatus == ConnectionStatus.Warning);
            }
        }

        public bool ConnectedOrWarning
        {
            get
            {
                // True for both Connected and Warning, so a connection with warnings still counts
                // as usable.
                return (this.Connected || this.ConnectionWarning);
            }
        }

        private string _StatusMsg;
        public string StatusMsg
        {
            get
            {
                return _StatusMsg;
            }
            set
            {
                _StatusMsg = value;
                RaisePropertyChangedEvent(nameof(StatusMsg));
            }
        }

        /// <summary>
        /// Inclusive bounds: 120 and 126 pass, 119, 127 and the unassigned 255 fail.
        /// </summary>
        public bool IsValidGatewayNodeId()
        {
            return GatewayNodeId >= GatewayNodeIdMin && GatewayNodeId <= GatewayNodeIdMax;
        }

        private string _hostIP;
        /// <summary>
        /// The IP address of the Tunnel application
        /// </summary>
        public string HostIP
        {
            get
            {
                return _hostIP;
            }
            set
            {
                _hostIP = value;
                RaisePropertyChangedEvent(nameof(HostIP));
            }
        }

        private string _nicName;
        /// <summary>
        /// The name of the network interface, which is used for communication
        /// </summary>
        public string NicName
        {
            get
            {
                return _nicName;
            }
            set
            {
                _nicName = value;
                RaisePropertyChangedEvent(nameof(NicName));
            }
        }

        private bool _isTunnelLicenseValid;
        /// <summary>
        /// Defines if the license (of the gateway) validates enough channels for the Tunnel
        /// </summary>
        public bool IsTunnelLicenseValid
        {
            get
            {
                return _isTunnelLicenseValid;
            }
            set
            {
                _isTunnelLicenseValid = value;
                RaisePropertyChangedEvent(nameof(IsTunnelLicenseValid));
            }
        }

        /// <summary>
        /// Defines if the license of the device is already read
        /// </summary>
        private bool _isLicenseRead;
        public bool IsLicenseRead
        {
            get
            {
                return _isLicenseRead;
            }
            set
            {
                _isLicenseRead = value;
                RaisePropertyChangedEvent(nameof(IsLicenseRead));
            }
        }              

        public FirmwareVersion GatewayFirmwareVersion { get; set; }

        private string _gatewayFirmware;
        /// <summary>
        /// Defines a string, containing the firmware version as string
        /// </summary>
        public string GatewayFirmware
        {
            get
            {
                return _gatewayFirmware;
            }
            set
            {
                _gatewayFirmware = value;
                RaisePropertyChangedEvent(nameof(GatewayFirmware));
            }
        }

        private int _productCode;
        /// <summary>
        /// Defines the productCode of the device
        /// </summary>
        public int ProductCode
        {
            get
            {
                return _productCode;
            }
            set
            {
                _productCode = value;
                RaisePropertyChangedEvent(nameof(ProductCode));
            }
        }

        /// <summary>
        /// Defines the serial number of the device
        /// </summary>
        public int SerialNumber { get; set; }

        /// <summary>
        /// Defines the MAC address of the device
        /// </summary>
        public string MacAddr { get; set; }

        /// <summary>
        /// Defines the license UID of the device
        /// </summary>
        public string LicUid { get; set; }

        /// <summary>
        /// Defines if the gateway is a Next Generation MK2 including Micro Gateway
        /// </summary>
        public bool IsMk2Gateway
        {
            get
            {
                // True only for product codes 0x35 and 0x3B. It is notified whenever ProductCode
                // changes through the chain set up in the constructor.
                return (ProductCode == 0x35 || ProductCode == 0x3B);
            }
        }

        private bool _isGatewayNameRead;
        /// <summary>
        /// Defines if the name of the connected gateway was already read
        /// </summary>
        public bool IsGatewayNameRead
        {
            get
            {
                return _isGatewayNameRead;
            }
            set
            {
                _isGatewayNameRead = value;
                RaisePropertyChangedEvent(nameof(IsGatewayNameRead));
            }
        }

        private int _gatewayName = 0;
        public int GatewayName
        {
            get
            {
                return _gatewayName;
            }
            set
            {
                _gatewayName = value;
                RaisePropertyChangedEvent(nameof(GatewayName));
            }
        }

        /// <summary>
        /// Replaced, not emptied, by ClearVisibleNodes. None of the node-list methods raises a
        /// notification.
        /// </summary>
        private List<int> _visibleNodes;
        /// <summary>
        /// This list contains all visible nodes for the external CAN bus
        /// </summary>
        public List<int> VisibleNodes
        {
            get
            {
                // Returns the live list, so callers see later additions and sorting. After
                // ClearVisibleNodes a reference taken earlier keeps the old contents.
                return _visibleNodes;
            }
        }

        public void ClearVisibleNodes()
        {
            this._visibleNodes = new List<int>();
        }

        /// <summary>
        /// Ignores ids already present, so each node appears at most once. The order stays as
        /// inserted until SortVisibleNodes runs.
        /// </summary>
        public void AddVisibleNode(int nodeId)
        {
            if (_visibleNodes.Contains(nodeId) == false)
            {
                _visibleNodes.Add(nodeId);
            }
        }

        public void SortVisibleNodes()
        {
            // Sorts the current list in place in ascending node-id order.
            this._visibleNodes.Sort();
        }

        private int _trafficPerSecondPDO;
        public int TrafficPerSecondPDO
        {
            get
            {
                return _trafficPerSecondPDO;
            }
            set
            {
                _trafficPerSecondPDO = value;
                RaisePropertyChangedEvent(nameof(TrafficPerSecondPDO));
            }
        }

        private int _trafficPerSecondSDO;
        public int TrafficPerSecondSDO
        {
            get
            {
                return _trafficPerSecondSDO;
            }
            set
            {
                _trafficPerSecondSDO = value;
                RaisePropertyChangedEvent(nameof(TrafficPerSecondSDO));
            }
        }        

        public int LastPacketCountPDO { get; set; }
        public int LastPacketCountSDO { get; set; }

        private string canStatusMsg = "N/A";
        public string CanStatusMsg
        {
            get
            {
                return canStatusMsg;
            }
            set
            {
                canStatusMsg = value;
                RaisePropertyChangedEvent(nameof(CanStatusMsg));
            }
        }

        #region PingTimes
        //not easy to compare these values with usual ping tools because this does not use the ICMP protocol but CanOverHid via CANopen which has more statistically overhead
        //for example when doing "ping www.google.de" it will say an average ping time of 5 ms. well, this makes this value lower than the lowest achivable ping time here
        //regarding UI and other "complex" tasks etc.

        private List<long> _pingTimes;
        /// <summary>
        /// Replacing the list raises a notification, but adding to the existing list does not.
        /// </summary>
        public List<long> PingTimes
        {
            get
            {
                return _pingTimes;
            }
            set
            {
                _pingTimes = value;
                RaisePropertyChangedEvent(nameof(PingTimes));
            }
        }

        private long _pingAvg;
        public long PingAvg
        {
            get
            {
                return _pingAvg;
            }
            set
            {
                _pingAvg = value;
                RaisePropertyChangedEvent(nameof(PingAvg));
            }
        }

        private long _pingMin;
        public long PingMin
        {
            get
            {
                return _pingMin;
            }
            set
            {
                _pingMin = value;
                RaisePropertyChangedEvent(nameof(PingMin));
            }
        }

        private long _pingMax;
        public long PingMax
        {
            get
            {
                return _pingMax;
            }
            set
            {
                _pingMax = value;
                RaisePropertyChangedEvent(nameof(PingMax));
            }
        }

        public  int CriticalPingCounter { get; set; }
        public int CriticalAvgPingCounter { get; set; }

        private bool _criticalPingError;
        public bool CriticalPingError
        {
            get
            {
                return _criticalPingError;
            }
            set
            {
                _criticalPingError = value;
                RaisePropertyChangedEvent(nameof(CriticalPingError));
            }
        }

        public bool InitialPing { get; set; } = true;

        /// <summary>
        /// The upper bounds are inclusive. For example, a PingAvg of 5 gives Excellent, 12 gives
        /// Good, 30 gives Acceptable and 31 gives Poor. A PingAvg of 0 means no average yet and
        /// gives None.
        /// </summary>
        public NetworkQuality NetworkQuality
        {
            get
            {
                if (this.PingAvg == 0) //Important! Avoid div0 on first init
                {
                    return NetworkQuality.None;
                }
                else if (this.PingAvg <= PingTime_ExcellentThreshold)
                {
                    return NetworkQuality.Excellent;
                }
                else if (this.PingAvg <= PingTime_GoodThreshold)
                {
                    return NetworkQuality.Good;
                }
                else if (this.PingAvg <= PingTime_AcceptableThreshold)
                {
                    return NetworkQuality.Acceptable;
                }
                
                return NetworkQuality.Poor;
            }
        }

        public static int PingTime_ExcellentThreshold { get { return 5; /*ms*/ } }
        public static int PingTime_GoodThreshold { get { return 15; /*ms*/ } }
        public static int PingTime_AcceptableThreshold { get { return 30; /*ms*/ } }

        /// <summary>
        /// Not part of NetworkQuality's grading, which already treats anything above 30 ms as Poor.
        /// </summary>
        public static int PingTime_PoorThreshold { get { return 500; /*ms*/ } }

        public static int CriticalPingCounterErrorThreshold { get { return 50; } }
        public static int CriticalAvgPingCounterErrorThreshold { get { return 10; } }

        #endregion PingTimes

        #region Gateway Bus Load

        /// <summary>
        /// Bus-load limits in ascending order, ending at MaxBusLoadLimit of 100.
        /// </summary>
        public static readonly int ExcellentBusLoadLimit = 30;
        public static readonly int GoodBusLoadLimit = 50;
        public static readonly int AcceptableBusLoadLimit = 80;
        public static readonly int PoorBusLoadLimit = 85;
        public static readonly int MaxBusLoadLimit = 100;

        /// <summary>
        /// Adjustments named for BusOverloadIndicator. The three lighter bands are negative and the
        /// two heavier ones positive, and CriticalBusOverloadIndicator is the named critical level.
        /// </summary>
        public static readonly int ExcellentBusOverloadIndicatorPenalty = -5;
        public static readonly int GoodBusOverloadIndicatorPenalty = -2;
        public static readonly int AcceptableBusOverloadIndicatorPenalty = -1;
        public static readonly int PoorBusOverloadIndicatorPenalty = 2;
        public static readonly int VeryPoorBusOverloadIndicatorPenalty = 25;

        public static readonly int CriticalBusOverloadIndicator = 100;

        /// <summary>
        /// The maximum load on CAN Tunnel target CAN bus (internal) before PDOs from gateway receive are dropped
        /// </summary>
        public static readonly int PdoThrottleCanBusLoadTheshold = 35;


        private ushort _busLoad;
        public ushort BusLoad
        {
            get
            {
                return _busLoad;
            }
            set
            {
                _busLoad = value;
                RaisePropertyChangedEvent(nameof(BusLoad));
            }
        }

        /// <summary>
        /// Plain auto-properties, unlike BusLoad, so changes to MaxBusLoad and BusOverloadIndicator
        /// raise no notification.
        /// </summary>
        public ushort MaxBusLoad { get; set; }

        public int BusOverloadIndicator { get; set; }

        private bool _cricicalBusOverload = false;
        public bool CriticalBusOverload
        {
            get
            {
                return _cricicalBusOverload;
            }
            set
            {
                _cricicalBusOverload = value;
                RaisePropertyChangedEvent(nameof(CriticalBusOverload));
            }
        }      
        
        /// <summary>
        /// Raises no notification when changed, so the UI does not see throttling toggle through
        /// this property.
        /// </summary>
        public bool PdoThrottleActive { get; set; }

        /// <summary>
        /// Indexed by CAN identifier. The constructor's array covers 0 to 0x7FF, so a larger
        /// identifier would fall outside it. The setter can swap in a different array.
        /// </summary>
        public bool[] PdoThrottleDropPdo { get; set; }
                

        #endregion Gateway Bus Load
    }
}
