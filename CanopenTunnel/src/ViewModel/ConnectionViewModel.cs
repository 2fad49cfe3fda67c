using System.Threading.Tasks;
using WpfHelper;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Util;
using CanopenTunnel.Controller;
using System.Diagnostics;
using Serilog;

namespace CanopenTunnel.ViewModel {
	/// <summary>
	/// Read-only projection of one ConnectionModel for binding. Derived flags are computed on each
	/// get, so every model property a getter reads must be chained to that getter's name in the
	/// constructor, or the view keeps showing a stale value.
	/// </summary>
	public class ConnectionViewModel : ObservableObject {
		#region Fields

		private MainModel _mainModel;
		private ConnectionModel _connectionModel;

		#endregion Fields

		#region Constructor

		public ConnectionViewModel(MainModel mainModel, ConnectionModel connectionModel) : base(false) {
			_mainModel = mainModel;
			_connectionModel = connectionModel;

			HyperlinkClickedCommand = new AsyncDelegateCommand(HyperlinkClicked, false);

			// ConnectionStatus fans out to every status-derived flag. When a new getter reads
			// ConnectionStatus, directly or through another property, add a matching line here.
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), "ConnectionStatus");
            AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(Connected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(Disconnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(Connecting));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(Error));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(Warning));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(ConnectedOrWarning));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(ConnectedOrError));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(DisconnectedOrError));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(CriticalPing));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.GatewayFirmware), nameof(GatewayFirmware));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.GatewayName), nameof(GatewayName));
			// GatewayName depends on IsGatewayNameRead as well as on the raw name, because the
			// getter returns "N/A" until the name has been read.
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsGatewayNameRead), nameof(GatewayName));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsGatewayNameRead), nameof(IsGatewayNameRead));
            AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(ConectionState));
            AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(ConnectionProtocol));
            AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(ConnectionProtocolDescription));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.StatusMsg), nameof(StatusMsg));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IP), nameof(IP));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Port), nameof(Port));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.HostIP), nameof(HostIP));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.NicName), nameof(NicName));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(EthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(EthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsTunnelLicenseValid), nameof(IsTunnelLicenseValid));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsTunnelLicenseValid), nameof(LicenseStatus));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsLicenseRead), nameof(IsLicenseRead));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsLicenseRead), nameof(LicenseStatus));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.CanStatusMsg), nameof(CanStatusMsg));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.TrafficPerSecondPDO), nameof(TrafficPerSecondPDO));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.TrafficPerSecondSDO), nameof(TrafficPerSecondSDO));
			// PingAvg is chained to ConnectionStatus too, so the text is re-read on status changes
			// even when the average itself does not change.
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(PingAvg));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.PingAvg), nameof(PingAvg));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.PingAvg), nameof(NetworkQuality));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.PingMax), nameof(PingMax));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.CriticalPingError), nameof(CriticalPing));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ProductCode), nameof(IsMk2Gateway));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsMk2Gateway), nameof(IsMk2Gateway));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.BusLoad), nameof(BusLoad));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.BusLoad), nameof(BusLoadInverted));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.BusLoad), nameof(BusLoadStatus));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Connection), nameof(Connection));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Connection), nameof(IsSecondaryConnection));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Connection), nameof(IsSecondaryEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(IsSecondaryEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(IsSecondaryEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ProductCode), nameof(IsMk2GatewayEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsMk2Gateway), nameof(IsMk2GatewayEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(IsMk2GatewayEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(IsMk2GatewayEthernetConnected));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.IsRemapActive), nameof(IsRemapActive));
			// A change of ActiveConnSettingsSnapshot also refreshes IsRemapActive, because the
			// remap flag can change with the active settings without its own notification being
			// raised.
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ActiveConnSettingsSnapshot), nameof(IsRemapActive));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.ConnectionStatus), nameof(IsQuallityEllipseVisible));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.CriticalPingError), nameof(IsQuallityEllipseVisible));
			AddChainedProperty(_connectionModel, nameof(ConnectionModel.Protocol), nameof(IsQuallityEllipseVisible));



		}

		#endregion Constructor
		/// <summary>
		/// Process.Start runs on a worker thread so that the shell launch does not block the UI
		/// thread. The URL is built from IP on each click, so it always uses the current address.
		/// The call throws if IP is null.
		/// </summary>
		private async Task HyperlinkClicked(object sender)
		{
			await Task.Run(() =>
			{
				Process.Start(new ProcessStartInfo
				{
					FileName = "http://" + IP.ToString() + "/",
					UseShellExecute = true
				});
			});
		}
		#region Public Properties
		
		/// <summary>
		/// Returns the Connection in status 'connected'.
		/// </summary>
		public bool Connected {
			get { return _connectionModel.Connected; }
		}

		/// <summary>
		/// Returns the Connection in status 'disconnected'.
		/// </summary>
		public bool Disconnected {
			get { return _connectionModel.Disconnected; }
		}

		/// <summary>
		/// Returns the Connection in status 'connecting'.
		/// </summary>
		public bool Connecting {
			get { return _connectionModel.Connecting; }
		}
		/// <summary>
		/// Returns the Connection in status 'error'.
		/// </summary>
		public bool Error {
			get { return _connectionModel.ConnectionError; }
		}

		/// <summary>
		/// Returns the Connection in status 'warning'.
		/// </summary>
		public bool Warning {
			get { return _connectionModel.ConnectionWarning; }
		}

		/// <summary>
		/// Returns the Connection in status 'connected' or 'warning'.
		/// </summary>
		public bool ConnectedOrWarning {
			get { return _connectionModel.ConnectedOrWarning; }
		}

		/// <summary>
		/// Returns the Connection in status 'connected' or 'error'.
		/// </summary>
		public bool ConnectedOrError {
			// This includes warning as well as connected and error, because it is built on
			// ConnectedOrWarning.
			get { return Error || ConnectedOrWarning; }
		}

		/// <summary>
		/// Returns the Connection in status 'disconnected' or 'error'.
		/// </summary>
		public bool DisconnectedOrError {
			get { return Disconnected || Error; }
		}
		
		/// <summary>
		/// Returns the current ConnectionStatus of the associated ConnectionModel.
		/// </summary>
		public ConnectionStatus ConnectionStatus {
			get { return _connectionModel.ConnectionStatus; }
		}

		/// <summary>
		/// Returns the IP address of the ConnectionModel.
		/// </summary>
		public string IP {
            get { return _connectionModel.IP; }
		}

		/// <summary>
		/// Returns the I/O Port of the ConnectionModel.
		/// </summary>
		public string Port {
            get { return _connectionModel.Port.ToString(); }
		}

		/// <summary>
		/// Returns the ConnectionProtocol (the CAN-Gateway interface used).
		/// </summary>
		public ConnectionProtocol ConnectionProtocol {
			get { return _connectionModel.Protocol; }
		}

        /// <summary>
        /// Returns the connection protocol (CAN-Gateway interface used) description.
        /// </summary>
        public string ConnectionProtocolDescription {
            get { return CanopenTunnel.Model.Util.EnumHelper.GetDescription(_connectionModel.Protocol); }
        }

        /// <summary>
        /// Returns the current error message of the associated ConnectionModel instance.
        /// </summary>
        public string StatusMsg {
			get { return _connectionModel.StatusMsg; }
		}

		/// <summary>
		/// Returns the description of the ConnectionStatus of the associated ConnectionModel.
		/// </summary>
		public string ConectionState {
			get { return EnumHelper.GetDescription(ConnectionStatus); }
		}

		/// <summary>
		/// Returns the local host IP address that is used for the connection.
		/// </summary>
		public string HostIP {
			get { return _connectionModel.HostIP; }
		}

		/// <summary>
		/// Returns the name of the NIC which is used for the connection.
		/// </summary>
		public string NicName {
			get { return _connectionModel.NicName; }
		}

		/// <summary>
		/// Returns if the Ethernet connection of the ConnectionModel is connected.
		/// </summary>
		public bool EthernetConnected {
			// This is true only for the Ethernet protocol while the status is connected or
			// warning. Because of that, the properties that use it are chained to both Protocol
			// and ConnectionStatus.
			get { return (ConnectionProtocol == CanopenTunnel.Model.Enum.ConnectionProtocol.Ethernet) && ConnectedOrWarning; }
		}

		/// <summary>
		/// Returns the Connection (Primary or Seconday).
		/// </summary>
		public Connection Connection {
			get { return _connectionModel.Connection; }
		}

		/// <summary>
		/// Returns if the connection is the secondary connection.
		/// </summary>
		public bool IsSecondaryConnection {
			get { return Connection == Connection.Secondary; }
		}

		/// <summary>
		/// Returns if it is the secondary Ethernet connection of the ConnectionModel.
		/// </summary>
		public bool IsSecondaryEthernetConnected {
			get { return IsSecondaryConnection && EthernetConnected; }
		}

		/// <summary>
		/// Returns if the connection currently uses the remapped IP Address.
		/// </summary>
		public bool IsRemapActive {
			get { return _connectionModel.IsRemapActive; }
		}

		/// <summary>
		/// Returns the gateway firmware.
		/// </summary>
		public string GatewayFirmware {
            get { return string.IsNullOrEmpty(_connectionModel.GatewayFirmware) ? "N/A" : _connectionModel.GatewayFirmware; }
        }

		/// <summary>
		/// Returns if the gateway name could be read from the connected CAN-Gateway.
		/// </summary>
		public bool IsGatewayNameRead {
			get { return _connectionModel.IsGatewayNameRead; }
		}

		/// <summary>
		/// Returns the gateway name.
		/// </summary>
		public string GatewayName {
			// The cast reinterprets the raw name value as a GatewayProductCode, and the text comes
			// from that enum's description.
			get { return !IsGatewayNameRead ? "N/A" : 
							       EnumHelper.GetDescription((GatewayProductCode)_connectionModel.GatewayName); }
		}

		/// <summary>
		/// Returns if the license of the CAN-Gateway is valid.
		/// </summary>
		public bool IsTunnelLicenseValid {
			get { return _connectionModel.IsTunnelLicenseValid; }
		}

		/// <summary>
		/// Returns if the license of the CAN-Gateway could be read from the connected CAN-Gateway.
		/// </summary>
		public bool IsLicenseRead {
			get { return _connectionModel.IsLicenseRead; }
		}

		/// <summary>
		/// Returns the license status
		/// </summary>
		public string LicenseStatus {
			get {
				if (IsLicenseRead) {
					// The validity flag is shown only after the licence has been read. Before that
					// the text is "N/A", whatever IsTunnelLicenseValid holds.
					return IsTunnelLicenseValid ? "License Valid" : "License Invalid";
				} else {
					return "N/A";
				}
			}
		}

		/// <summary>
		/// Returns the CAN status of the CAN-Gateway.
		/// </summary>
		public string CanStatusMsg {
            get { return _connectionModel.CanStatusMsg; }
		}

		/// <summary>
		/// Return the traffic of the CAN-Gateway of CAN PDO messages in Packets/s.
		/// </summary>
		public string TrafficPerSecondPDO {
			get { return _connectionModel.TrafficPerSecondPDO.ToString() + " Packets/s"; }
		}

		/// <summary>
		/// Return the traffic of the CAN-Gateway of CAN SDO messages in Packets/s.
		/// </summary>
		public string TrafficPerSecondSDO {
			get { return _connectionModel.TrafficPerSecondSDO.ToString() + " Packets/s"; }
		}

		/// <summary>
		/// Returns the PingAvg of the CAN-Gateway.
		/// </summary>
		public string PingAvg {
            get {
                // The message is built before the quality check so that the raw value can go into
                // the error log when no quality branch matches.
                string msg = "Delay: " + _connectionModel.PingAvg.ToString() + "ms ";
                if (NetworkQuality == NetworkQuality.None) {
                    return "Delay: N/A";
                }
                else if (NetworkQuality == NetworkQuality.Excellent) {
                    return msg + "(excellent)";
                } else if (NetworkQuality == NetworkQuality.Good) {
                    return msg + "(good)";
                } else if (NetworkQuality == NetworkQuality.Acceptable) {
                    return msg + "(acceptable)";
                } else if (NetworkQuality == NetworkQuality.Poor) {
                    return msg + "(poor)";
                }
                // This point is reached only for a NetworkQuality value outside the five handled
                // here. Each time the binding re-reads the text, one error line is logged.
                Log.Error(LogManager.BuildLogMessage("ConnectionVM.PingAvg", "Error Reading Ping, " + msg));
                return "Error Reading Ping";
            }
		}

		/// <summary>
		/// Returns the PingMax of the CAN-Gateway.
		/// </summary>
		public string PingMax {
            get { return "Max: " + _connectionModel.PingMax.ToString() + "ms"; }
        }

		/// <summary>
		/// Returns if the ping is too critical.
		/// </summary>
		public bool CriticalPing {
			get { return _connectionModel.CriticalPingError && (Error || ConnectedOrWarning); }
		}

		/// <summary>
		/// Returns the NetworkQuality of the CAN-Gateway.
		/// </summary>
		public NetworkQuality NetworkQuality {
			get { return _connectionModel.NetworkQuality; }
		}

		/// <summary>
		/// Returns if the connected gateway is of product type MK2.
		/// </summary>
		public bool IsMk2Gateway {
			get { return _connectionModel.IsMk2Gateway; }
		}

		/// <summary>
		/// Returns if the connected MK2 gateway uses the ethernet link.
		/// </summary>
		public bool IsMk2GatewayEthernetConnected {
			get { return IsMk2Gateway && EthernetConnected; }
		}

		/// <summary>
		/// Returns the BusLoad of the CAN-Gateway.
		/// </summary>
		public ushort BusLoad {
			get { return _connectionModel.BusLoad; }
		}

		/// <summary>
		/// Returns the inverted busload
		/// </summary>
		public ushort BusLoadInverted {
			// The cast to ushort is taken after int arithmetic. For example, a load of 30 gives
			// 70. A load above 100 gives a negative int, which wraps around: 101 gives 65535.
			get { return (ushort)(100 - _connectionModel.BusLoad); }
		}

		/// <summary>
		/// Returns the BusLoadStatus.
		/// </summary>
		public BusLoadStatus BusLoadStatus {
			get {
				// The limits are checked in ascending order and each branch uses <=, so the first
				// limit that BusLoad does not exceed decides the status. This assumes Excellent <=
				// Good <= Acceptable <= Max. Anything above MaxBusLoadLimit maps to None.
				if (BusLoad <= ConnectionModel.ExcellentBusLoadLimit) {
					return BusLoadStatus.Excellent;
				} else if (BusLoad <= ConnectionModel.GoodBusLoadLimit) {
					return BusLoadStatus.Good;
				} else if (BusLoad <= ConnectionModel.AcceptableBusLoadLimit) {
					return BusLoadStatus.Acceptable;
				} else if (BusLoad <= ConnectionModel.MaxBusLoadLimit) {
					return BusLoadStatus.Poor;
				} else {
					return BusLoadStatus.None;
				}
			}
		}

        public bool TestMemoryLeak {
            get {
                return true;
            }
        }

		/// <summary>
		/// Returns whether the quallity ellipse should be visible
		/// </summary>
		public bool IsQuallityEllipseVisible {
			// This reads CriticalPing and EthernetConnected, so it is chained to ConnectionStatus,
			// CriticalPingError and Protocol in the constructor.
			get { return !CriticalPing || EthernetConnected; }
		}
		#endregion
		#region Public Commands

		/// <summary>
		/// Returns the HyperlinkClickedCommand
		/// </summary>
		public AsyncDelegateCommand HyperlinkClickedCommand { get; private set; }
		#endregion
	}
}
