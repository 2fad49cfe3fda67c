/*
 * Bridges two CANopen gateway links by opening a primary and a secondary connection, querying each
 * gateway over SDO, scanning the bus for nodes and then forwarding packets received on either link
 * to the other one. ConnectPrimary and ConnectSecondary only open the transport and leave each
 * link Initiating. AfterConnectionRoutine must then run with both links up: it reads identity,
 * license and firmware, scans nodes, starts the timers and only at the end attaches the tunnelling
 * receive handlers. Received packets travel from each CanOpen AsyncCanRx event through a per-link
 * wrapper into ProcessRxCanPacket, which filters and remaps them and sends them out on the
 * opposite link. Connection loss, receive errors, ping critical conditions and rejected firmware
 * all end in FatalErrorHandler, which tears the links down and marks the status Error.
 */
using VelbeFen.Communication;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using ConnectionSettings.Model.Enum;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// Creates its own tunnelling manager and packet counter, and uses the model, ping controller
    /// and settings controller it is given. Every CanOpen event gets a Primary or Secondary wrapper
    /// handler, so one shared implementation can learn which ConnectionModel raised the event.
    /// </summary>
    public class CommunicationController
    {
        /// <summary>
        /// Constant spans for the trial countdown: each tick subtracts TimeSpan_1s, and the trial
        /// expires once the remaining time is at or below TimeSpan_0s.
        /// </summary>
        private readonly TimeSpan TimeSpan_0s = new TimeSpan(0, 0, 0);
        private readonly TimeSpan TimeSpan_1s = new TimeSpan(0, 0, 1);

        private MainModel _mainModel;
        /// <summary>
        /// Decides for every non-gateway packet whether it is forwarded and with which COB-ID; one
        /// instance serves both directions.
        /// </summary>
        private TunnelingManager _tunnelingManager;
        /// <summary>
        /// Writes per-type, per-direction and per-link counts into mainModel.CounterModel, which
        /// the traffic-per-second timer later reads back as differences.
        /// </summary>
        private PacketCountController _packetCounter;
        private SettingsController _settingsController;

        /// <summary>
        /// Public so other code can reach the same ping controller; this class subscribes to and
        /// unsubscribes from its CriticalConditionOccurred event on every connect and disconnect.
        /// </summary>
        public PingController PingController { get; private set; }

        //Init Gateway (GW) Sdo tunneling
        private bool InitDone = false;
        /// <summary>
        /// Placeholder error text for a CommResult that never came from a real read; status
        /// messages equal to it are never shown, so only genuine SDO errors reach StatusMsg.
        /// </summary>
        private string readResultInitString = "Initial Values";

        //Trial
        private Timer trialTimer = null;
        /// <summary>
        /// Stays true across reconnects while the trial is running, so a new connection continues
        /// the countdown instead of restarting the 60 minutes. Only SetupTrial resets it, and only
        /// when both links hold a valid tunnel license.
        /// </summary>
        private bool trialIsSetUp = false;

        //Traffic Per Second
        private Timer timerTrafficPerSecond = null;

        //Protocol Transmitting
        private Timer timerProtocolTransmitting = null;

        /// <summary>
        /// Only stores references and resets both status texts; no connection or timer is started
        /// until ConnectPrimary/ConnectSecondary and AfterConnectionRoutine run.
        /// </summary>
        public CommunicationController(MainModel mainModel, PingController pingController, SettingsController settingsController)
        {
            _mainModel = mainModel;
            _tunnelingManager = new TunnelingManager();
            _packetCounter = new PacketCountController(mainModel.CounterModel);
            _settingsController = settingsController;

            PingController = pingController;

            // Gives both links a neutral status before the first connect, the same text
            // CleanUpConnModel restores after a disconnect.
            _mainModel.PrimaryConnModel.StatusMsg = "No Error";
            _mainModel.SecondaryConnModel.StatusMsg = "No Error";
        }

        /// <summary>
        /// Opens only the transport of the primary link; the result is true when the link reached
        /// Initiating.
        /// </summary>
        public bool ConnectPrimary()
        {
            return ConnectGatewayDevice(_mainModel.PrimaryConnModel);
        }
        //Handlers PrimaryCan
        private void PrimaryCan_ScanNodes_AsyncCanRx(object sender, AsyncCanRxEventArgs e)
        {
            // All four primary wrappers pass PrimaryConnModel, so the shared handlers know which
            // link a packet or error belongs to; the secondary wrappers below mirror them.
            ScanNodes_OnAsyncCanRx(_mainModel.PrimaryConnModel, sender, e);
        }
        private void PrimaryCan_AsyncCanRx(object sender, AsyncCanRxEventArgs e)
        {
            OnAsyncCanRx(_mainModel.PrimaryConnModel, sender, e);
        }
        private void PrimaryCan_OnConnectionLost(object sender, System.EventArgs e)
        {
            OnConnectionLost(_mainModel.PrimaryConnModel, sender, e);
        }
        private void PrimaryCan_OnRxError(object sender, ExceptionEventArgs e)
        {
            OnRxError(_mainModel.PrimaryConnModel, sender, e);
        }

        /// <summary>
        /// Counterpart of ConnectPrimary for the secondary link, with the same meaning of the
        /// return value.
        /// </summary>
        internal bool ConnectSecondary()
        {
            return ConnectGatewayDevice(_mainModel.SecondaryConnModel);
        }
        //Handlers SecondaryCan
        private void SecondaryCan_ScanNodes_AsyncCanRx(object sender, AsyncCanRxEventArgs e)
        {
            ScanNodes_OnAsyncCanRx(_mainModel.SecondaryConnModel, sender, e);
        }
        private void SecondaryCan_AsyncCanRx(object sender, AsyncCanRxEventArgs e)
        {
            OnAsyncCanRx(_mainModel.SecondaryConnModel, sender, e);
        }
        private void SecondaryCan_OnConnectionLost(object sender, System.EventArgs e)
        {
            OnConnectionLost(_mainModel.SecondaryConnModel, sender, e);
        }
        private void SecondaryCan_OnRxError(object sender, ExceptionEventArgs e)
        {
            OnRxError(_mainModel.SecondaryConnModel, sender, e);
        }

        /// <summary>
        /// A link needs an LC license only when it is not an MK2 gateway and its tunnel license
        /// check did not succeed; CleanUpConnModel clears IsTunnelLicenseValid, so after a
        /// disconnect this is true for any non-MK2 link.
        /// </summary>
        private bool lcLicenseMissing(ConnectionModel connModel)
        {
            return !connModel.IsMk2Gateway && !connModel.IsTunnelLicenseValid;
        }
        
        /// <summary>
        /// LicenseManager returns a pair: Item1 reports success, and Item2 carries the failure text
        /// added to the error log.
        /// </summary>
        private void createLcLicenseRequest(ConnectionModel connModel)
        {
            var reqResult = LicenseManager.CreateLcLicenseRequest(connModel);
            // The outcome is only logged; StatusMsg and the license flags are left unchanged in
            // either case.
            if (reqResult.Item1)
            {
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.createLcLicenseRequest", connModel.Connection, "Requested LC License"));
            }
            else
            {
                string errorMsg = "LC License Request failed: " + reqResult.Item2;
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.createLcLicenseRequest", connModel.Connection, errorMsg));
            }
        }

        /// <summary>
        /// Checks each link on its own, so zero, one or two requests may be created in a single
        /// call.
        /// </summary>
        public void CreateLcLicenseRequest()
        {
            if (lcLicenseMissing(_mainModel.PrimaryConnModel))
            {
                createLcLicenseRequest(_mainModel.PrimaryConnModel);
            }
            
            if (lcLicenseMissing(_mainModel.SecondaryConnModel))
            {
                createLcLicenseRequest(_mainModel.SecondaryConnModel);
            }
        }
        
        /// <summary>
        /// Forwards directly to LicenseManager; nothing here re-runs CheckLicense, so
        /// IsTunnelLicenseValid reflects the new license only after the next
        /// AfterConnectionRoutine.
        /// </summary>
        public void ImportLcLicense()
        {
            LicenseManager.ImportLcLicense();
        }
        
        //---Helper functions---
        //--Gateway and Node discovery--
        private bool ConnectGatewayDevice(ConnectionModel connModel)
        {
            // Opens one gateway link. It builds a CanOpen object and TCP settings from the active
            // settings snapshot, fills in host NIC data, connects at the configured baud rate and
            // hooks ConnectionLost. It returns true with status Initiating. Any exception is
            // routed to FatalErrorHandler, and false is returned.
            Tuple<CanOpen, CommunicationSettingsBase> tuple_canOpen_commCfg = null;
            CommunicationSettingsBase settings = null;

            // Clearing the shared flag stops OnAsyncCanRx from forwarding packets on either link
            // until AfterConnectionRoutine completes again.
            InitDone = false;
            connModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Connecting;

            // Clears this link's ping statistics first, so values from an earlier session are not
            // mixed with the new one.
            ResetPing(connModel);

            // Reads the snapshot once, so the IP, port, connection type and baud rate used below
            // come from the same settings state.
            var settingsSnapshot = connModel.ActiveConnSettingsSnapshot;

            string connectionString;
            ushort connectionPort;

            // Picks the address by link role; the port int is cast to ushort without a check, so
            // 70000 would wrap to 4464.
            if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Primary)
            {
                connectionString = settingsSnapshot.PrimaryIP;
                connectionPort = (ushort)settingsSnapshot.PrimaryPort;
            }
            else if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Secondary)
            {
                connectionString = connModel.ActiveConnSettingsSnapshot.SecondaryIP;
                connectionPort = (ushort)_mainModel.SecondaryConnModel.ActiveConnSettingsSnapshot.SecondaryPort;
            }
            else
            {
                throw new ApplicationException("Connection " + connModel.Connection + " not supported!");
            }

            // GetCommCfg throws for any connection type other than Ethernet; that exception is not
            // caught here.
            tuple_canOpen_commCfg = GetCommCfg(settingsSnapshot.ConnectionType, connectionString, connectionPort);
            settings = tuple_canOpen_commCfg.Item2;

            // A null settings object means the IP text did not parse. The method then falls
            // through to return false without assigning CanOpen or changing the status text.
            if (settings != null)
            {
                // CanOpen is assigned under its lock because the receive, tunnelling and
                // disconnect paths read and clear it under the same lock.
                lock (connModel.CanOpenLockObject)
                {
                    connModel.CanOpen = tuple_canOpen_commCfg.Item1;
                }
                try
                {
                    // Host IP and NIC name are resolved only for Ethernet links, before the
                    // connect, from the remote address of this link's role.
                    if (settingsSnapshot.ConnectionType == ConnectionSettings.Model.Enum.ConnectionType.Ethernet)
                    {
                        if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Primary)
                        {
                            GetHostIP(settingsSnapshot.PrimaryIP, connModel);
                        }
                        else if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Secondary)
                        {
                            GetHostIP(settingsSnapshot.SecondaryIP, connModel);
                        }
                    }

                    // Converts the enum to the numeric rate passed to Connect; unmapped values
                    // become 1000.
                    int baudrate = GetBaudrate(settingsSnapshot.CanBaudrate);

                    lock (connModel.CanOpenLockObject)
                    {
                        if (connModel.CanOpen != null)
                        {
                            // Connect runs while the lock is held, so a concurrent disconnect
                            // cannot null CanOpen halfway through. ConnectionLost is hooked only
                            // after Connect returns, which means a failed connect leaves no
                            // handler attached.
                            connModel.CanOpen.Connect(settings, baudrate);

                            if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Primary)
                            {
                                connModel.CanOpen.ConnectionLost += PrimaryCan_OnConnectionLost;
                            }
                            else if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Secondary)
                            {
                                connModel.CanOpen.ConnectionLost += SecondaryCan_OnConnectionLost;
                            }
                        }
                    }
                    // Success leaves the link in Initiating, not Connected; AfterConnectionRoutine
                    // sets Connected once both gateways have been set up.
                    connModel.StatusMsg = "No Error";
                    connModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Initiating;
                    Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, "Initiating"));

                    return true;
                }
                catch (SocketException se)
                {

                    // The text chosen here becomes the link's StatusMsg through FatalErrorHandler,
                    // which writes it after the teardown.
                    string errorMessage = string.Empty;

                    // A timeout gets a readable message; any other code is reported by its
                    // SocketError name, for example SocketErrorCode=ConnectionRefused.
                    if (se.SocketErrorCode == SocketError.TimedOut)
                        errorMessage = "Socket timed out";
                    else
                        errorMessage = $"SocketErrorCode={se.SocketErrorCode}";

                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, errorMessage, se));

                    FatalErrorHandler(errorMessage, connModel);
                }
                catch (IOException ioe)
                {
                    string errorMessage = string.Empty;
                    // Only an IOException that wraps another exception gets a text; a
                    // ConnectionReset inner socket error is shown as Port blocked.
                    if (ioe.InnerException != null)
                    {
                        if (ioe.InnerException is SocketException)
                        {
                            if ((ioe.InnerException as SocketException).SocketErrorCode == SocketError.ConnectionReset)
                            {
                                errorMessage = "Port blocked";
                            }
                            else
                            {
                                errorMessage = "Generic Socket Error";
                            }
                        }
                        else
                        {
                            errorMessage = "Connection failed";
                        }
                    }

                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, errorMessage, ioe));

                    FatalErrorHandler(errorMessage, connModel);
                }
                catch (Exception e)
                {
                    // The catch-all keeps a failure of any other type from escaping to the caller;
                    // it still ends in FatalErrorHandler and a false return.
                    string errorMessage = "Connection Failed";

                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, errorMessage, e));

                    FatalErrorHandler(errorMessage, connModel);
                }
            }

            return false;
        }
        //Async Communication
        private void ScanNodes_OnAsyncCanRx(CanopenTunnel.Model.ConnectionModel connModel, object sender, AsyncCanRxEventArgs e)
        {
            ScanNodes_ProcessRxCanPacket(e.CanPacket.CanPacket, connModel);
        }
        /// <summary>
        /// Tunnelling handler; packets that arrive while InitDone is false are discarded, because
        /// ConnectGatewayDevice clears it and AfterConnectionRoutine sets it only after setup.
        /// </summary>
        private void OnAsyncCanRx(CanopenTunnel.Model.ConnectionModel connModel, object sender, AsyncCanRxEventArgs e)
        {
            // InitDone is one flag for both links, so reconnecting either link pauses forwarding
            // in both directions.
            if (InitDone)
            {
                ProcessRxCanPacket(e.CanPacket.CanPacket, connModel);
            }
        }
        //Disconnect Gateway(s)
        private void DisconnectGatewayDevice(ConnectionModel connModel)
        {
            // Returns early on null, which lets both disconnect paths pass the model without
            // checking it first.
            if (connModel == null)
            {
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.DisconnectGatewayDevice", "Skip request to disconnect (connModel == null)"));
                return;
            }

            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.DisconnectGatewayDevice", connModel.Connection, "Disconnecting"));
            try
            {
                // Stop and the handler removals run under the CanOpen lock, so TunnelCanPacket
                // cannot send on this object while it is being stopped.
                lock (connModel.CanOpenLockObject)
                {
                    if (connModel.CanOpen == null) 
                    {
                        Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.DisconnectGatewayDevice", connModel.Connection, "Skip request to disconnect (connModel.CanOpen == null)"));
                    }
                    else if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Primary)
                    {
                        connModel.CanOpen.Stop();
                        connModel.CanOpen.AsyncCanRx -= PrimaryCan_AsyncCanRx;
                        connModel.CanOpen.ConnectionLost -= PrimaryCan_OnConnectionLost;
                        connModel.CanOpen.RxError -= PrimaryCan_OnRxError;
                    }
                    else if (connModel.Connection == CanopenTunnel.Model.Enum.Connection.Secondary)
                    {
                        connModel.CanOpen.Stop();
                        connModel.CanOpen.AsyncCanRx -= SecondaryCan_AsyncCanRx;
                        connModel.CanOpen.ConnectionLost -= SecondaryCan_OnConnectionLost;
                        connModel.CanOpen.RxError -= SecondaryCan_OnRxError;
                    }
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.DisconnectGatewayDevice", connModel.Connection, e));
            }
            finally
            {
                // Cleanup runs in finally, so the model is reset to Disconnected and CanOpen is
                // set to null even when Stop or the handler removal throws.
                CleanUpConnModel(connModel);
            }
        }
        /// <summary>
        /// Returns every per-session field of the link to its idle default, including ping, bus
        /// load, license, identity and traffic values, then drops the CanOpen reference under its
        /// lock. Status is set last, to No Error and Disconnected. FatalErrorHandler overwrites
        /// both fields afterwards.
        /// </summary>
        private void CleanUpConnModel(ConnectionModel connModel)
        {
            connModel.InitialPing = true;
            connModel.CriticalAvgPingCounter = 0;
            connModel.CriticalPingCounter = 0;
            connModel.CriticalPingError = false;
            connModel.BusLoad = 0;
            connModel.PdoThrottleActive = false;
            connModel.BusOverloadIndicator = 0;
            connModel.CriticalBusOverload = false;
            connModel.IsGatewayNameRead = false;
            connModel.GatewayFirmware = "N/A";
            connModel.GatewayName = 0;
            connModel.HostIP = "N/A";
            connModel.IP = null;
            connModel.IsLicenseRead = false;
            connModel.IsTunnelLicenseValid = false;
            connModel.LastPacketCountPDO = 0;
            connModel.LastPacketCountSDO = 0;
            connModel.NicName = "N/A";
            connModel.PingAvg = 0;
            connModel.PingMax = 0;
            connModel.PingMin = 0;
            connModel.PingTimes.Clear();
            connModel.Port = 0;
            connModel.ProductCode = 0;
            connModel.TrafficPerSecondPDO = 0;
            connModel.TrafficPerSecondSDO = 0;
            // Setting CanOpen to null is what other methods check before using the link, for
            // example TunnelCanPacket and the identity readers.
            lock (connModel.CanOpenLockObject)
            {
                connModel.CanOpen = null;
            }
            connModel.StatusMsg = "No Error";
            connModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Disconnected;
        }

        //CanBus Connection LOST
        private void OnConnectionLost(CanopenTunnel.Model.ConnectionModel connModel, object sender, System.EventArgs e)
        {
            // Raised by CanOpen for the link whose wrapper handler fired; the link is handled like
            // any other fatal error.
            string errorMessage = "Connection Lost";

            Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, errorMessage));

            FatalErrorHandler(errorMessage, connModel);
        }
        /// <summary>
        /// The exception carried by the event is logged, and then the link goes through the same
        /// fatal path as a connection loss.
        /// </summary>
        private void OnRxError(CanopenTunnel.Model.ConnectionModel connModel, object sender, ExceptionEventArgs e)
        {
            string errorMessage = "Rx Error";

            Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", connModel.Connection, errorMessage, e.Exception));

            FatalErrorHandler(errorMessage, connModel);
        }
        /// <summary>
        /// Central error exit. It tears links down, then stores the message and the Error status on
        /// the affected link.
        /// </summary>
        private void FatalErrorHandler(string errorMsg, ConnectionModel connModel)
        {
            // If connModel.Connecting is true only this link is disconnected; otherwise both are,
            // since every forwarded packet needs the opposite link as well.
            if (connModel.Connecting)
            {
                DisconnectSingleConnection(connModel);
            }
            else
            {
                DisconnectBothConnections();
            }

            // Written after the disconnect on purpose: CleanUpConnModel sets StatusMsg to No Error
            // and the status to Disconnected, and this overrides both.
            connModel.StatusMsg = errorMsg;
            connModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Error;
        }

        //Helper functions for ScanVisibleNodes
        private void ScanNodes_ProcessRxCanPacket(CanPacket canPacket, ConnectionModel connModel)
        {
            // Only used during ScanVisibleNodes, while the scan handlers are attached.
            int nodeId;
            // A node counts as visible when an SDO response for the device-type object arrives
            // from it; PacketAnalyzer supplies the responding node ID through nodeId.
            if (PacketAnalyzer.IsSdoResponse(canPacket, SdoManager.DeviceTypeIndex, SdoManager.DeviceTypeSubindex, out nodeId))
            {
                // Every matching response adds the node, and ScanVisibleNodes sorts the list
                // afterwards.
                connModel.AddVisibleNode(nodeId);
            }
        }

        //Tunnel Can Packets
        private void ProcessRxCanPacket(CanPacket canPacket, ConnectionModel connModel)
        {
            // While an expired trial is in effect every received packet is dropped before it is
            // analysed or counted.
            if (_mainModel.SettingsModel.IsInTrialVersion && _mainModel.SettingsModel.IsTrialExpired)
            {
                return;
            }

            bool tunnelPacket = false;
            // The destination is always the other link: packets from Primary go to Secondary, and
            // any other link sends to Primary.
            ConnectionModel destinationConnModel = connModel.Connection == Connection.Primary ? _mainModel.SecondaryConnModel : _mainModel.PrimaryConnModel;

            // The packet type chosen here drives the gateway-SDO check, the counters and the
            // per-destination forwarding filter in TunnelCanPacket.
            var packetType = PacketAnalyzer.IdentifyPacketType(canPacket);

            // SDO traffic addressed to this link's own gateway is handled apart from bus traffic
            // and is not counted as received here.
            if (PacketAnalyzer.IsGatewaySdo(packetType, canPacket, connModel))
            {
                // Ping replies are consumed by the ping controller and never forwarded.
                if (PingController.IsAnyPingObject(canPacket, connModel))
                {
                    RecievePing(canPacket, connModel);
                }
                else if (_mainModel.PrimaryConnModel.GatewayNodeId != _mainModel.SecondaryConnModel.GatewayNodeId)
                {
                    // Other gateway SDOs are forwarded only when the two gateways have different
                    // node IDs, and then with their COB-ID unchanged.
                    tunnelPacket = true;
                }
            }
            else
            {
                // The received packet is counted before the forwarding decision, so dropped
                // packets still count as received.
                _packetCounter.CountPacket(packetType, true, connModel.Connection);
                // Throttling applies only when the setting is enabled and at least one of the two
                // links currently has PdoThrottleActive set.
                bool throttle = _mainModel.SettingsModel.EnablePdoThrottling && (_mainModel.PrimaryConnModel.PdoThrottleActive || _mainModel.SecondaryConnModel.PdoThrottleActive);
                // Dropping foreign SDOs is requested only for packets that arrive on the primary
                // link.
                bool dropForeign = _mainModel.SettingsModel.DropForeignSdo && connModel.Connection == Connection.Primary;
                int transformedCobId;

                // The node remap always comes from the secondary link's snapshot, whichever
                // direction the packet travels. On true, transformedCobId is the COB-ID to send
                // with.
                if (_tunnelingManager.CheckTunnelCanPacket(canPacket, connModel, destinationConnModel, _mainModel.SecondaryConnModel.ActiveConnSettingsSnapshot.NodeRemap, _mainModel.SettingsModel.ExcludeForceSensors, throttle, dropForeign, out transformedCobId))
                {
                    // The packet object is changed in place, so its COB-ID is the remapped one
                    // from here on.
                    canPacket.CobId = transformedCobId;
                    tunnelPacket = true;
                }
            }

            // One send path serves both the gateway-SDO and the bus-traffic branches.
            if (tunnelPacket)
            {
                TunnelCanPacket(canPacket, packetType, connModel, destinationConnModel);
            }
        }
        /// <summary>
        /// Sends one packet on the destination link if the filter allows its type, and counts it as
        /// transmitted. Any exception is logged rather than thrown, so one failed send does not
        /// stop packet reception.
        /// </summary>
        private void TunnelCanPacket(CanPacket packet, PacketType packetType, ConnectionModel originConnModel, ConnectionModel destinationConnectionModel)
        {
            try
            {
                // The filter table is chosen by destination, so each link has its own allowed
                // packet types; the dictionary is indexed directly, so a type without an entry
                // throws and is logged below.
                if (destinationConnectionModel.Connection == Connection.Primary ? _mainModel.FilterModel.PrimaryConnectionForwardingByPacketType[packetType] : _mainModel.FilterModel.SecondaryConnectionForwardingByPacketType[packetType])
                {
                    // Holding the destination's lock keeps a disconnect from nulling CanOpen while
                    // the send runs.
                    lock (destinationConnectionModel.CanOpenLockObject)
                    {
                        // Nothing is sent while the destination has no CanOpen or no transport
                        // protocol, for example after it was cleaned up.
                        if (destinationConnectionModel.CanOpen != null && destinationConnectionModel.CanOpen.CanTransportProt != null)
                        {
                            destinationConnectionModel.CanOpen.SendCan(packet.CobId, packet.Data, packet.DataLength);
                        }
                    }
                    // The transmit count is taken whenever the filter passed, even when the null
                    // check above skipped the send.
                    _packetCounter.CountPacket(packetType, false, destinationConnectionModel.Connection);
                }
            }
            catch (Exception e)
            {
                string logMessage;
                // The shared ExceptionCounter is incremented inside the message, so every failed
                // send raises it by one. The destination is logged as its enum number.
                logMessage = $"TunnelDestination.Connection={(int)destinationConnectionModel.Connection}, ExceptionCounter={++_mainModel.ExceptionModel.ExceptionCounter}";
                if (e is ObjectDisposedException)
                {
                    logMessage += ", ObjectDisposedException";
                }
                else if (e is InvalidOperationException)
                {
                    logMessage += ", InvalidOperationException";
                }
                else if (e is IOException)
                {
                    logMessage += ", IOException";
                    if (e.InnerException != null)
                    {
                        if (e.InnerException is SocketException)
                        {
                            logMessage += ", InnerException=SocketException";
                            int anErrorCode = (e.InnerException as SocketException).ErrorCode;
                            logMessage += $", ErrorCode={anErrorCode}";
                            // Win32Exception built from the socket error code gives the operating
                            // system's text for that code, which is appended to the log line.
                            string windows32ErrorMessage = (new Win32Exception(anErrorCode)).Message;
                            logMessage += $", Win32Exception(ErrorCode).Message={windows32ErrorMessage}";
                        }
                    }
                }
                Log.Error(LogManager.BuildLogMessage("CommunicationController.TunnelCanPacket", originConnModel.Connection, logMessage, e));
            }
        }

        //Init Gateway
        private int GetBaudrate(CanBaudrates canBaudrate)
        {
            // Starts at 1000, so an enum value without a case below is treated like BAUD_1000.
            int baudrate = 1000;
            switch (canBaudrate)
            {
                case CanBaudrates.BAUD_125:
                    baudrate = 125;
                    break;
                case CanBaudrates.BAUD_250:
                    baudrate = 250;
                    break;
                case CanBaudrates.BAUD_500:
                    baudrate = 500;
                    break;
                case CanBaudrates.BAUD_800:
                    baudrate = 800;
                    break;
                case CanBaudrates.BAUD_1000:
                    baudrate = 1000;
                    break;
                default:
                    break;
            }
            return baudrate;
        }
        /// <summary>
        /// Returns a CanOpen object together with its transport settings; the settings part is null
        /// when the IP text is not a valid address.
        /// </summary>
        private Tuple<CanOpen, CommunicationSettingsBase> GetCommCfg(ConnectionType connType, string ip, ushort port)
        {
            CanOpen canOpen = null;
            CommunicationSettingsBase commCfg = null;

            // Ethernet is the only supported type; CanOpen is created with the CanOverHorch
            // transport before the address is checked.
            if (connType == ConnectionType.Ethernet)
            {
                canOpen = new CanOpen(CanTransportProtocolType.CanOverHorch);
                IPAddress ipAddress;
                if (IPAddress.TryParse(ip, out ipAddress))
                {
                    commCfg = new CommTcpIpSettings(ipAddress, port);
                }
            }
            else
            {
                // Any other connection type throws; ConnectGatewayDevice calls this before its try
                // block, so the exception reaches the caller.
                throw new ApplicationException("Connection Type " + connType + " not supported!");
            }
            return Tuple.Create(canOpen, commCfg);
        }

        //Disconnect
        public void DisconnectSingleConnection(ConnectionModel connModel)
        {
            // The traffic, ping and protocol-flag timers are shared by both links, so they stop
            // even when only one link is disconnected.
            DisposeTrafficPerSecond();
            DisposePingAndBusLoad();
            DisposeProtocolTransmitting();

            DisconnectGatewayDevice(connModel);
        }

        /// <summary>
        /// Stops the shared timers and ping first, then closes primary before secondary; each close
        /// catches its own exceptions, so secondary is still closed if primary fails.
        /// </summary>
        public void DisconnectBothConnections()
        {
            DisposeTrafficPerSecond();
            DisposePingAndBusLoad();
            DisposeProtocolTransmitting();

            DisconnectGatewayDevice(_mainModel.PrimaryConnModel);
            DisconnectGatewayDevice(_mainModel.SecondaryConnModel);
        }

        //Main Workflow
        public void PrepareConnection()
        {
            // Refreshes the connection settings ahead of a connect; which snapshot the connect
            // reads is decided by SettingsController.
            _settingsController.GetNewestConnSettings();
        }

        /// <summary>
        /// Copies the active snapshot's address and port into both link models for display; it does
        /// not affect an open connection.
        /// </summary>
        public void UpdateIpData()
        {
            UpdateIpDataHelper(_mainModel.PrimaryConnModel);
            UpdateIpDataHelper(_mainModel.SecondaryConnModel);
        }

        private void UpdateIpDataHelper(ConnectionModel connModel)
        {
            // Two separate ifs, so a link role that is neither Primary nor Secondary keeps its old
            // IP and Port.
            if (connModel.Connection == Connection.Primary)
            {
                connModel.IP = connModel.ActiveConnSettingsSnapshot.PrimaryIP;
                connModel.Port = (ushort)connModel.ActiveConnSettingsSnapshot.PrimaryPort;
            }
            if (connModel.Connection == Connection.Secondary)
            {
                connModel.IP = connModel.ActiveConnSettingsSnapshot.SecondaryIP;
                connModel.Port = (ushort)connModel.ActiveConnSettingsSnapshot.SecondaryPort;
            }
        }

        /// <summary>
        /// Finds which local address and network adapter the host uses to reach the gateway, and
        /// stores them in HostIP and NicName. The stores run in finally, so they happen on success,
        /// on the early return and on every exception.
        /// </summary>
        public void GetHostIP(string RemoteIP, ConnectionModel connModel)
        {
            String ip = "Failed reading IP";
            String name = "No name read";

            try
            {
                // IPAddress.Parse throws FormatException for bad text; that type is not in the
                // list below, so the result is Unknown error.
                IPEndPoint remoteIPEndpoint = new IPEndPoint(IPAddress.Parse(RemoteIP), 7035);
                using Socket socket = new Socket(remoteIPEndpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                // Connecting a UDP socket sends no packet; it only makes the operating system
                // choose a route, whose local address is then read from LocalEndPoint.
                socket.Connect(remoteIPEndpoint);
                var iPAddr = ((IPEndPoint)socket.LocalEndPoint).Address;
                ip = iPAddr.ToString();
                // Every adapter is searched for the chosen local address; the description of the
                // last matching adapter becomes the NIC name.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in nics)
                {
                    var adapterProperties = nic.GetIPProperties();
                    // Adapters of type Wireless80211 are passed over; all others have their
                    // unicast addresses compared.
                    foreach (var entry in adapterProperties.UnicastAddresses.Where(x => nic.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 || (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nic.OperationalStatus == OperationalStatus.Up)))
                    {
                        if (iPAddr.Equals(entry.Address))
                        {
                            name = nic.Description;
                        }
                    }
                }
                // The return still runs the finally block, which stores the values found.
                return;

            }
            catch (Exception e)
            {
                // Known network and permission failures give the Failed texts; any other
                // exception, including a parse failure, gives Unknown error.
                if (e is ArgumentNullException || e is SocketException || e is ObjectDisposedException || e is SecurityException || e is System.InvalidOperationException)
                {
                    ip = "Failed reading IP";
                    name = "Failed identification";
                }
                else
                {
                    ip = "Unknown error";
                    name = "Unknown error";
                }
            }
            finally
            {
                connModel.HostIP = ip;
                connModel.NicName = name;
            }
        }

        /// <summary>
        /// Second connection phase; both links must already be Initiating or connected. It
        /// identifies and configures both gateways, scans nodes, starts the timers and tunnelling,
        /// and returns true once both links are Connected. A false return leaves the links as they
        /// are, and none is disconnected here.
        /// </summary>
        public bool AfterConnectionRoutine()
        {
            // Either link being neither ConnectedOrWarning nor Initiating aborts before any SDO is
            // sent.
            if (!_mainModel.PrimaryConnModel.ConnectedOrWarning && !_mainModel.PrimaryConnModel.Initiating)
            {
                return false;
            }
            if (!_mainModel.SecondaryConnModel.ConnectedOrWarning && !_mainModel.SecondaryConnModel.Initiating)
            {
                return false;
            }

            // Node IDs are read first because the later SDO reads address the gateway by its node
            // ID.
            GetGatewayNodeId(_mainModel.PrimaryConnModel);
            GetGatewayNodeId(_mainModel.SecondaryConnModel);

            // Without a valid gateway node ID on both links, setup stops, and GetGatewayNodeId may
            // already have set StatusMsg.
            if (!_mainModel.PrimaryConnModel.IsValidGatewayNodeId() || !_mainModel.SecondaryConnModel.IsValidGatewayNodeId())
            {
                return false;
            }

            // ProductCode must be read before firmware evaluation, which switches on it; if the
            // read fails, ProductCode keeps its previous value.
            GetGatewayProductCode(_mainModel.PrimaryConnModel);
            GetGatewayProductCode(_mainModel.SecondaryConnModel);

            GetGatewaySerialNumber(_mainModel.PrimaryConnModel);
            GetGatewaySerialNumber(_mainModel.SecondaryConnModel);

            GetGatewayMacAddr(_mainModel.PrimaryConnModel);
            GetGatewayMacAddr(_mainModel.SecondaryConnModel);

            GetGatewayLicenseUid(_mainModel.PrimaryConnModel);
            GetGatewayLicenseUid(_mainModel.SecondaryConnModel);

            // License results decide SetupTrial's outcome, so both checks must finish before it
            // runs.
            CheckLicense(_mainModel.PrimaryConnModel);
            CheckLicense(_mainModel.SecondaryConnModel);

            // Runs once per setup: with both links licensed any trial ends; otherwise the
            // countdown starts or keeps running.
            SetupTrial();

            // PDO filters are opened before tunnelling starts.
            SetPDOFilters(_mainModel.PrimaryConnModel);
            SetPDOFilters(_mainModel.SecondaryConnModel);

            // GetGatewayName marks IsGatewayNameRead even when its read fails.
            GetGatewayName(_mainModel.PrimaryConnModel);
            GetGatewayName(_mainModel.SecondaryConnModel);

            // Firmware below the product's minimum makes EvaluateGatewayFirmwareVersion disconnect
            // the links, which the null check below detects.
            GetGatewayFirmwareVersion(_mainModel.PrimaryConnModel);
            GetGatewayFirmwareVersion(_mainModel.SecondaryConnModel);

            // A firmware below the minimum takes both links down, and the steps below need both.
            if (_mainModel.PrimaryConnModel.CanOpen == null || _mainModel.SecondaryConnModel.CanOpen == null)
            {
                return false;
            }

            // The inhibit timer is set to zero before the node scan, which sends its SDO requests
            // 1 ms apart.
            DisableSdoInhibitTimer(_mainModel.PrimaryConnModel);
            DisableSdoInhibitTimer(_mainModel.SecondaryConnModel);

            // Blocks for more than three seconds while both buses are scanned.
            ScanVisibleNodes(_mainModel.PrimaryConnModel, _mainModel.SecondaryConnModel);

            // The traffic baseline is taken now, so the first per-second value covers only traffic
            // after setup.
            SetupTrafficPerSecond();

            SetupProtocolTransmitting();

            // InitDone must be true before the handlers are attached, otherwise OnAsyncCanRx would
            // discard the first packets.
            InitDone = true;

            // Tunnelling handlers are attached only now, after the scan handlers are removed, so a
            // link never has both kinds attached.
            SetUpAsyncCommunication(_mainModel.PrimaryConnModel);
            SetUpAsyncCommunication(_mainModel.SecondaryConnModel);

            // Ping and bus-load monitoring start last, when both links are ready to carry the ping
            // SDOs.
            SetupPingAndBusLoad(_mainModel.PrimaryConnModel, _mainModel.SecondaryConnModel);

            // Both links become Connected together, only after every earlier step passed.
            _mainModel.PrimaryConnModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Connected;
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", _mainModel.PrimaryConnModel.Connection, "Connected"));

            _mainModel.SecondaryConnModel.ConnectionStatus = CanopenTunnel.Model.Enum.ConnectionStatus.Connected;
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.ConnectGatewayDevice", _mainModel.SecondaryConnModel.Connection, "Connected"));

            return true;
        }

        /// <summary>
        /// Runs the license check for one link and stores the outcome in IsTunnelLicenseValid and
        /// IsLicenseRead.
        /// </summary>
        private void CheckLicense(ConnectionModel connModel)
        {
            var licenseCheckResult = LicenseManager.CheckTunnelLicense(connModel);
            // Item1 means the license could be read, and Item2 means it is valid; only both
            // together count as a valid tunnel license.
            connModel.IsTunnelLicenseValid = licenseCheckResult.Item1 && licenseCheckResult.Item2;
            if (!licenseCheckResult.Item1)
            {
                // A failed read shows LicenseManager's message in Item3; a readable but invalid
                // license keeps the current status text.
                connModel.StatusMsg = licenseCheckResult.Item3;
            }
            // IsLicenseRead records whether the read itself succeeded, separately from whether the
            // license is valid.
            connModel.IsLicenseRead = licenseCheckResult.Item1;
        }

        /// <summary>
        /// Chooses between licensed and trial operation from both links' license flags, and starts
        /// the trial countdown once.
        /// </summary>
        private void SetupTrial()
        {
            // Both links must be licensed; a single unlicensed gateway puts the whole tunnel into
            // trial mode.
            if (_mainModel.PrimaryConnModel.IsTunnelLicenseValid && _mainModel.SecondaryConnModel.IsTunnelLicenseValid)
            {
                _mainModel.SettingsModel.IsInTrialVersion = false;
                _mainModel.SettingsModel.IsTrialExpired = false;

                trialIsSetUp = false; //reset it in case they change connections while still in trial
            }
            else
            {
                // IsTrialExpired is left unchanged here, so a trial that already expired stays
                // expired on a new connection.
                _mainModel.SettingsModel.IsInTrialVersion = true;
            }

            // A new countdown starts only when none is running; for example, reconnecting at 45
            // minutes left continues from there.
            if (!trialIsSetUp && _mainModel.SettingsModel.IsInTrialVersion)
            {
                _mainModel.SettingsModel.IsTrialExpired = false;
                // 60 minutes at one tick per second gives 3600 ticks before expiry.
                _mainModel.CounterModel.TrialTime = TimeSpan.FromMinutes(60.0);
                // A System.Timers.Timer raises Elapsed on a thread-pool thread, so the countdown
                // runs beside the tunnelling and ping threads.
                trialTimer = new Timer(1000.0);
                trialTimer.Elapsed += OnTrialCountdownTick;
                trialTimer.AutoReset = true;
                trialTimer.Start();

                // Set after Start so the next SetupTrial call sees the running countdown and does
                // not create a second timer.
                trialIsSetUp = true;
            }
        }

        /// <summary>
        /// Runs once per second: it takes one second off the trial time and, at zero, expires the
        /// trial and disconnects both links.
        /// </summary>
        private void OnTrialCountdownTick(object sender, ElapsedEventArgs eventArgs)
        {
            // Counts down only while in trial, not yet expired and above zero, so the time never
            // goes below zero.
            if (_mainModel.SettingsModel.IsInTrialVersion && !_mainModel.SettingsModel.IsTrialExpired && _mainModel.CounterModel.TrialTime > TimeSpan_0s)
            {
                _mainModel.CounterModel.TrialTime = _mainModel.CounterModel.TrialTime.Subtract(TimeSpan_1s);
            }

            // Checked on every tick, so a trial time already at zero expires on the next tick even
            // if nothing was subtracted.
            if (_mainModel.CounterModel.TrialTime <= TimeSpan_0s)//Trial expired,
            {
                // From here on ProcessRxCanPacket drops every packet, until SetupTrial clears the
                // flag once both links are licensed.
                _mainModel.SettingsModel.IsTrialExpired = true;
                //stop trial timer
                if (trialTimer != null)
                {
                    // Stopping and disposing the timer ends further ticks; setting it to null
                    // keeps this block from running twice.
                    trialTimer.Stop();
                    trialTimer.Dispose();
                    trialTimer = null;
                }
                //Disconnect Gateway(s)
                DisconnectBothConnections();
            }
        }

        /// <summary>
        /// Probes node IDs from GatewayNodeIdMax down to GatewayNodeIdMin and takes the first one
        /// the gateway answers. If none answers, the ID is set to UnassignedNodeId, which
        /// AfterConnectionRoutine rejects.
        /// </summary>
        private void GetGatewayNodeId(ConnectionModel connModel)
        {
            // The placeholder result is left only if the loop never runs; its message is then not
            // copied to StatusMsg.
            var readResult = new CommResult(false, 0, readResultInitString);
            byte nodeID;
            // Probing runs from high to low, so if several IDs would answer, the highest one wins;
            // break keeps nodeID at the ID that answered.
            for (nodeID = ConnectionModel.GatewayNodeIdMax; nodeID >= ConnectionModel.GatewayNodeIdMin; --nodeID)
            {
                readResult = SdoManager.ProbeNodeId(connModel, nodeID);
                if (readResult.Success)
                {
                    break;
                }
            }

            // Success depends only on the last probe, which is the one that broke the loop.
            if (readResult.Success)
            {
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewayNodeId", connModel.Connection, "NodeId=" + nodeID));
                connModel.GatewayNodeId = nodeID;
            }
            else
            {
                // On failure the last probe's error becomes the status text, so the user sees why
                // the lowest ID failed.
                connModel.GatewayNodeId = ConnectionModel.UnassignedNodeId;
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayNodeId", connModel.Connection, "NodeId=UNKNOWN"));
                if (readResult.ErrorMessage != readResultInitString)
                {
                    connModel.StatusMsg = readResult.ErrorMessage;
                }
            }
        }

        /// <summary>
        /// Finds which nodes answer on each bus. It attaches the scan handlers, sends a device-type
        /// SDO upload to every node ID from SlaveNodeIdMin up to 125 on both links, waits for
        /// replies, detaches the handlers, sorts the results and logs them.
        /// </summary>
        private void ScanVisibleNodes(ConnectionModel primaryConnModel, ConnectionModel secondaryConnModel)
        {
            //Create new Lists for visible Nodes
            primaryConnModel.ClearVisibleNodes();
            secondaryConnModel.ClearVisibleNodes();

            //Setup Async communication for scanning
            ScanNodes_SetupAsyncCommunication(primaryConnModel);
            // The scan handlers also attach RxError, so a receive error during the scan is handled
            // as fatal.
            ScanNodes_SetupAsyncCommunication(secondaryConnModel);

            //Probe all nodeId's
            int nodeId;
            // The gateway's own node ID is skipped on each link, because the gateway is not listed
            // as a bus node.
            for (nodeId = ConnectionModel.SlaveNodeIdMin; nodeId < 126; nodeId++)
            {
                if (nodeId != primaryConnModel.GatewayNodeId)
                {
                    // UnattendedSdoUl returns without waiting; any reply arrives through the scan
                    // handler and is added by ScanNodes_ProcessRxCanPacket.
                    primaryConnModel.CanOpen.UnattendedSdoUl(nodeId, SdoManager.DeviceTypeIndex, SdoManager.DeviceTypeSubindex);
                }

                if (nodeId != secondaryConnModel.GatewayNodeId)
                {
                    secondaryConnModel.CanOpen.UnattendedSdoUl(nodeId, SdoManager.DeviceTypeIndex, SdoManager.DeviceTypeSubindex);
                }

                // A 1 ms pause between node IDs spaces out the requests on both buses.
                Thread.Sleep(1);
            }
            // Replies may arrive for up to 3 seconds after the last request; a node that answers
            // later is not listed.
            Thread.Sleep(3000);

            //End Async communication for scanning
            ScanNodes_DeinitAsyncCommunication(primaryConnModel);
            // Detaching the scan handlers also removes RxError, which SetUpAsyncCommunication
            // attaches again with the tunnelling handler.
            ScanNodes_DeinitAsyncCommunication(secondaryConnModel);
            Thread.Sleep(1);

            // Replies arrive in any order, so each list is sorted before it is logged.
            primaryConnModel.SortVisibleNodes();
            secondaryConnModel.SortVisibleNodes();

            // Builds a comma-separated list for the log, for example 2,5,17; an empty list logs
            // VisibleNodes= with nothing after it.
            var visNodesStr = string.Empty;
            foreach (var nodeID in primaryConnModel.VisibleNodes)
            {
                if (visNodesStr != string.Empty)
                {
                    visNodesStr += ",";
                }
                visNodesStr += nodeID;
            }
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.ScanVisibleNodeIds", primaryConnModel.Connection, "VisibleNodes=" + visNodesStr));

            visNodesStr = string.Empty;
            foreach (var nodeID in secondaryConnModel.VisibleNodes)
            {
                if (visNodesStr != string.Empty)
                {
                    visNodesStr += ",";
                }
                visNodesStr += nodeID;
            }
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.ScanVisibleNodeIds", secondaryConnModel.Connection, "VisibleNodes=" + visNodesStr));
        }

        /// <summary>
        /// Reads the gateway's product code and stores it in ProductCode, which later selects the
        /// minimum firmware version.
        /// </summary>
        private void GetGatewayProductCode(ConnectionModel connModel)
        {
            var readResult = SdoManager.ReadProductCode(connModel);

            if (readResult.Success)
            {
                int productCode = readResult.Value;
                string productName;
                // The name is used only in the log line; an unrecognised code is still stored as
                // it is.
                switch ((GatewayProductCode)productCode)
                {
                    case GatewayProductCode.E2CAN_LC_Gateway:
                        productName = "E2CAN LC Gateway";
                        break;
                    case GatewayProductCode.E2CAN_Gateway_MK2:
                        productName = "E2CAN Gateway MK2";
                        break;
                    case GatewayProductCode.Smart_IO:
                        productName = "Smart I/O";
                        break;
                    default:
                        productName = "Unknown Gateway";
                        break;
                }
                // X8 formats the code as eight hex digits, for example 0x0000ABCD.
                string productLogStr = "ProductCode=0x" + productCode.ToString("X8") + ", Product=" + productName;
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewayProductCode", connModel.Connection, productLogStr));
                // ProductCode is written only on success; a failure keeps the earlier value and
                // may set StatusMsg.
                connModel.ProductCode = readResult.Value;
            }
            else
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayProductCode", connModel.Connection, readResult.ErrorMessage));
                if (readResult.ErrorMessage != readResultInitString)
                {
                    connModel.StatusMsg = readResult.ErrorMessage;
                }
            }
        }

        /// <summary>
        /// Reads the serial number over SDO and stores 0 when the link is gone or the read fails.
        /// </summary>
        private void GetGatewaySerialNumber(ConnectionModel connModel)
        {
            // The lock is held only for the null check; the SDO read runs outside it.
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen == null)
                {
                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewaySerialNumber", connModel.Connection, "CanOpen == null"));
                    connModel.SerialNumber = 0;
                    return;
                }
            }

            // A failed read is logged without changing StatusMsg, unlike the product-code and
            // node-ID readers.
            var readResult = SdoManager.ReadSerialNumber(connModel);
            if (!readResult.Success)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewaySerialNumber", connModel.Connection, "Couldn't read S/N"));
                connModel.SerialNumber = 0;
                return;
            }

            var serialNumber = readResult.Value;
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewaySerialNumber", connModel.Connection, "S/N=" + serialNumber));
            connModel.SerialNumber = serialNumber;
        }
        
        /// <summary>
        /// Builds the MAC address from three 16-bit SDO reads, and stores an empty string if the
        /// link is gone or any read fails.
        /// </summary>
        private void GetGatewayMacAddr(ConnectionModel connModel)
        {
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen == null)
                {
                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayMacAddr", connModel.Connection, "CanOpen == null"));
                    connModel.MacAddr = string.Empty;
                    return;
                }
            }

            // Collects six bytes: each read adds its low byte first, then its high byte.
            var MacAdrr = new List<byte>();
            // Any failed word aborts the whole address, so a partial MAC is never stored.
            for (var i = 0; i < 3; i++)
            {
                var readResult = SdoManager.ReadMacAddr(connModel, i);
                if (!readResult.Success)
                {
                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayMacAddr", connModel.Connection, "Couldn't read MAC Address"));
                    connModel.MacAddr = string.Empty;
                    return;
                }
                // Casting to byte keeps the low 8 bits; the shift by 8 brings the next 8 bits
                // down.
                MacAdrr.Add((byte)readResult.Value);
                MacAdrr.Add((byte)(readResult.Value >> 8));
            }

            var macAddress = string.Empty;
            // Printing indices 5 down to 0 reverses the byte order: reads 0x1122, 0x3344 and
            // 0x5566 fill the list as 22,11,44,33,66,55 and give 556633441122.
            for (int i = 5; i >= 0; i--)
            {
                macAddress += MacAdrr[i].ToString("X02");
            }
            
            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewayMacAddr", connModel.Connection, "MACAddress=" + macAddress));
            connModel.MacAddr = macAddress;
        }

        /// <summary>
        /// Builds the license UID as 20 hex characters from five 16-bit reads, and stores an empty
        /// string if the link is gone or any read fails.
        /// </summary>
        private void GetGatewayLicenseUid(ConnectionModel connModel)
        {
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen == null)
                {
                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayLicenseUid", connModel.Connection, "CanOpen == null"));
                    connModel.LicUid = string.Empty;
                    return;
                }
            }

            var LicenseUidStr = string.Empty;
            // Index 0 to 4 selects which UID word is read; the words are appended in read order.
            for (int i = 0; i < 5; i++)
            {
                var readResult = SdoManager.ReadLicenseUid(connModel, i);
                if (!readResult.Success)
                {
                    Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayLicenseUid", connModel.Connection, "Couldn't read License UID"));
                    connModel.LicUid = string.Empty;
                    return;
                }

                // Each word is printed high byte first, so 0x12AB becomes 12AB, unlike the MAC
                // address order.
                LicenseUidStr += ((byte)(readResult.Value >> 8)).ToString("X02");
                LicenseUidStr += ((byte)readResult.Value).ToString("X02");
            }

            Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewayLicenseUid", connModel.Connection, "LicenseUID=" + LicenseUidStr));
            connModel.LicUid = LicenseUidStr;
        }

        /// <summary>
        /// Writes 0 ms to the gateway's SDO inhibit timer and reads it back for the log; the
        /// write's own result is not checked.
        /// </summary>
        private void DisableSdoInhibitTimer(ConnectionModel connModel)
        {
            // Zero removes the inhibit delay, so the quick SDO requests of the node scan are not
            // held back.
            SdoManager.WriteSdoInhibitTimer(connModel, 0);//0ms

            // The read-back confirms the value in the log; a failed read is logged but does not
            // stop setup.
            var readResult = SdoManager.ReadSdoInhibitTimer(connModel);

            if (readResult.Success)
            {
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.DisableSdoInhibitTimer", connModel.Connection, "SdoInhibitTimer=" + readResult.Value));
            }
            else
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.DisableSdoInhibitTimer", connModel.Connection, readResult.ErrorMessage));
            }
        }

        /// <summary>
        /// Reads the firmware word, logs it in readable form and then checks it against the
        /// product's minimum.
        /// </summary>
        private void GetGatewayFirmwareVersion(ConnectionModel connModel)
        {
            var readResult = SdoManager.ReadFirmwareVersion(connModel);

            if (readResult.Success)
            {
                // High byte before the dot, low byte as two decimal digits: 0x0110 is logged as
                // v1.16, and 0x0105 as v1.05.
                string fwString = "FWVersion=v" + (readResult.Value >> 8).ToString() + "." + (readResult.Value & 0xFF).ToString("D2");
                Serilog.Log.Information(LogManager.BuildLogMessage("CommunicationController.GetGatewayFirmwareVersion", connModel.Connection, fwString));
            }
            else
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.GetGatewayFirmwareVersion", connModel.Connection, readResult.ErrorMessage));
            }

            // Evaluation runs even after a failed read, which then only updates StatusMsg.
            EvaluateGatewayFirmwareVersion(connModel, readResult);
        }

        /// <summary>
        /// Stores the firmware as text and as a FirmwareVersion. If the product's minimum is not
        /// met, it disconnects and marks this link Error.
        /// </summary>
        private void EvaluateGatewayFirmwareVersion(ConnectionModel connModel, CommResult readResult)
        {
            if (readResult.Success)
            {
                int fullFirmwareVersion = readResult.Value;
                // Splits the 16-bit word into its two bytes; bits above 16 are ignored.
                byte firmwareVersionHigh = (byte)((fullFirmwareVersion >> 8) & 0xff);
                byte firmwareVersionLow = (byte)((fullFirmwareVersion >> 0) & 0xff);

                // The stored text has no zero padding, unlike the log: 0x0105 is stored as 1.5.
                connModel.GatewayFirmware = $"{firmwareVersionHigh}.{firmwareVersionLow}";
                connModel.GatewayFirmwareVersion = new FirmwareVersion(firmwareVersionHigh, firmwareVersionLow);

                bool validFwVers;
                // The minimum depends on the product code read earlier; an unrecognised code never
                // passes.
                switch ((GatewayProductCode)connModel.ProductCode)
                {
                    case GatewayProductCode.E2CAN_LC_Gateway:
                        // 0x0110 is a high byte of 1 and a low byte of 16, so 0x010F fails and
                        // 0x0110 or 0x0200 passes.
                        validFwVers = (fullFirmwareVersion >= 0x0110);
                        Serilog.Log.Debug(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, "E2CAN LC Gateway: validFwVers=" + validFwVers));
                        break;
                    case GatewayProductCode.E2CAN_Gateway_MK2:
                        validFwVers = (fullFirmwareVersion >= 0x0100);
                        Serilog.Log.Debug(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, "E2CAN Gateway MK2: validFwVers=" + validFwVers));
                        break;
                    case GatewayProductCode.Smart_IO:
                        validFwVers = (fullFirmwareVersion >= 0x0100);
                        Serilog.Log.Debug(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, "Smart I/O: validFwVers=" + validFwVers));
                        break;
                    default:
                        validFwVers = false;
                        Serilog.Log.Debug(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, "Unknown Gateway: validFwVers=" + validFwVers));
                        break;
                }

                // A rejected firmware brings down both links, because tunnelling needs both
                // gateways.
                if (!validFwVers)
                {
                    try
                    {
                        // Disconnects only when the link is not already Unknown or Error, where
                        // its teardown has already been done.
                        if (connModel.ConnectionStatus != CanopenTunnel.Model.Enum.ConnectionStatus.Unknown && connModel.ConnectionStatus != CanopenTunnel.Model.Enum.ConnectionStatus.Error)
                        {
                            DisconnectBothConnections();
                        }
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, "!validFwVers -> DisconnectBothConnections()", e));
                    }
                    finally
                    {
                        // The finally block makes sure this link gets the Invalid Firmware Version
                        // status even if the disconnect above threw.
                        var errorMessage = "Invalid Firmware Version";
                        Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.EvaluateGatewayFirmwareVersion", connModel.Connection, errorMessage));
                        FatalErrorHandler(errorMessage, connModel);
                    }
                }
            }
            else
            {
                if (readResult.ErrorMessage != readResultInitString)
                {
                    connModel.StatusMsg = readResult.ErrorMessage;
                }
            }
        }

        /// <summary>
        /// Stores the value from ReadProductCode in GatewayName and always marks the name as read,
        /// even on failure.
        /// </summary>
        private void GetGatewayName(ConnectionModel connModel)
        {
            // Uses the same SDO read as GetGatewayProductCode; the result goes into GatewayName.
            var readResult = SdoManager.ReadProductCode(connModel);
            if (readResult.Success)
            {
                connModel.GatewayName = readResult.Value;
            }
            else if (readResult.ErrorMessage != readResultInitString)
            {
                connModel.StatusMsg = readResult.ErrorMessage;
            }
            // Set on failure too, so IsGatewayNameRead means the attempt was made, not that it
            // succeeded.
            connModel.IsGatewayNameRead = true;
        }

        /// <summary>
        /// Enables all PDO filter bits when the gateway reports four readable filters; otherwise it
        /// gathers the readers' errors into StatusMsg.
        /// </summary>
        private void SetPDOFilters(ConnectionModel connModel) //for throttling
        {
            var readResult = SdoManager.ReadPdoFilters(connModel);

            // ReadPdoFilters returns at least four results, and all four must succeed before
            // anything is written.
            if (readResult[0].Success &&
                readResult[1].Success &&
                readResult[2].Success &&
                readResult[3].Success)//if any result is not valid, then the gateway version does not support PDO throttling
            {
                // -1 has every bit set, so each of the four filter words enables all its PDOs.
                int allOn = -1;
                SdoManager.WritePdoFilters(connModel, new int[] { allOn, allOn, allOn, allOn });
                // Reads the filters again after the write; the results are not checked here.
                readResult = SdoManager.ReadPdoFilters(connModel); //for debugging
            }
            else
            {
                // Messages are numbered from 1, for example Result 2:timeout; Result 4:abort; .
                // Results that still hold the placeholder are left out.
                string errMsg = "";
                bool showErrMsg = false;
                int counter = 1;

                // Each result with a real error is appended; if all of them are placeholders,
                // StatusMsg is not changed.
                foreach (var result in readResult)
                {
                    if (result.ErrorMessage != readResultInitString)
                    {
                        errMsg = errMsg + "Result " + counter.ToString() + ":" + result.ErrorMessage + "; ";
                        showErrMsg = true;
                    }

                    counter++;
                }

                if (showErrMsg)
                {
                    connModel.StatusMsg = errMsg;
                }
            }
        }

        //Helper function to set up Async Communication for scanning Bus Nodes
        private void ScanNodes_SetupAsyncCommunication(ConnectionModel connModel)
        {
            // Attaches the scan receive handler and RxError for the node scan; it does nothing
            // when the link has no CanOpen.
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen != null)
                {
                    if (connModel.Connection == Connection.Primary)
                    {
                        connModel.CanOpen.AsyncCanRx += PrimaryCan_ScanNodes_AsyncCanRx;
                        connModel.CanOpen.RxError += PrimaryCan_OnRxError;
                    }
                    else if (connModel.Connection == Connection.Secondary)
                    {
                        connModel.CanOpen.AsyncCanRx += SecondaryCan_ScanNodes_AsyncCanRx;
                        connModel.CanOpen.RxError += SecondaryCan_OnRxError;
                    }
                }
            }
        }

        /// <summary>
        /// Removes exactly the handlers ScanNodes_SetupAsyncCommunication attached, so scan replies
        /// no longer reach the visible-node lists.
        /// </summary>
        private void ScanNodes_DeinitAsyncCommunication(ConnectionModel connModel)
        {
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen != null)
                {
                    if (connModel.Connection == Connection.Primary)
                    {
                        connModel.CanOpen.AsyncCanRx -= PrimaryCan_ScanNodes_AsyncCanRx;
                        connModel.CanOpen.RxError -= PrimaryCan_OnRxError;
                    }
                    else if (connModel.Connection == Connection.Secondary)
                    {
                        connModel.CanOpen.AsyncCanRx -= SecondaryCan_ScanNodes_AsyncCanRx;
                        connModel.CanOpen.RxError -= SecondaryCan_OnRxError;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the tunnelling receive handler and RxError; DisconnectGatewayDevice removes
        /// both together with ConnectionLost.
        /// </summary>
        private void SetUpAsyncCommunication(ConnectionModel connModel)
        {
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen != null)
                {
                    if (connModel.Connection == Connection.Primary)
                    {
                        connModel.CanOpen.AsyncCanRx += PrimaryCan_AsyncCanRx;
                        connModel.CanOpen.RxError += PrimaryCan_OnRxError;
                    }
                    else if (connModel.Connection == Connection.Secondary)
                    {
                        connModel.CanOpen.AsyncCanRx += SecondaryCan_AsyncCanRx;
                        connModel.CanOpen.RxError += SecondaryCan_OnRxError;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a one-second timer that turns the cumulative packet counters into packets per
        /// second for each link and protocol group.
        /// </summary>
        private void SetupTrafficPerSecond()
        {
            //setup timer
            timerTrafficPerSecond = new System.Timers.Timer(1000);
            // AutoReset makes Elapsed fire every second until DisposeTrafficPerSecond stops the
            // timer.
            timerTrafficPerSecond.Elapsed += OnTrafficPerSecondTimerElapsed;
            timerTrafficPerSecond.AutoReset = true;

            //set up initial data
            _mainModel.PrimaryConnModel.TrafficPerSecondPDO = 0;
            _mainModel.PrimaryConnModel.TrafficPerSecondSDO = 0;
            // Seeds the baseline with the current counter sums, so the first tick reports only
            // packets counted since setup and not the whole history.
            _mainModel.PrimaryConnModel.LastPacketCountPDO = _mainModel.CounterModel.PDORxPrimaryCounter + _mainModel.CounterModel.PDOTxPrimaryCounter;
            _mainModel.PrimaryConnModel.LastPacketCountSDO = _mainModel.CounterModel.SDOCsRxPrimaryCounter + _mainModel.CounterModel.SDOCsTxPrimaryCounter + _mainModel.CounterModel.SDOScRxPrimaryCounter + _mainModel.CounterModel.SDOScTxPrimaryCounter;
            _mainModel.SecondaryConnModel.TrafficPerSecondPDO = 0;
            _mainModel.SecondaryConnModel.TrafficPerSecondSDO = 0;
            _mainModel.SecondaryConnModel.LastPacketCountPDO = _mainModel.CounterModel.PDORxSecondaryCounter + _mainModel.CounterModel.PDOTxSecondaryCounter;
            _mainModel.SecondaryConnModel.LastPacketCountSDO = _mainModel.CounterModel.SDOCsRxSecondaryCounter + _mainModel.CounterModel.SDOCsTxSecondaryCounter + _mainModel.CounterModel.SDOScRxSecondaryCounter + _mainModel.CounterModel.SDOScTxSecondaryCounter;

            // Started only after the baselines are set, so the first tick never sees a missing
            // baseline.
            timerTrafficPerSecond.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread once per second: it raises the counter update, then stores
        /// each sum's change since the last tick and the new sum as the next baseline.
        /// </summary>
        private void OnTrafficPerSecondTimerElapsed(object sender, System.Timers.ElapsedEventArgs eventArgs)
        {
            // RaiseUpdate runs before the differences are worked out.
            _mainModel.CounterModel.RaiseUpdate();

            // PDO traffic is receive plus transmit; the SDO sum below adds receive and transmit
            // counts for both the Cs and Sc groups.
            var newPacketCountPdo = _mainModel.CounterModel.PDORxPrimaryCounter + _mainModel.CounterModel.PDOTxPrimaryCounter;
            // For example, a sum of 1500 on the previous tick and 1620 now gives 120 PDO packets
            // per second.
            _mainModel.PrimaryConnModel.TrafficPerSecondPDO = newPacketCountPdo - _mainModel.PrimaryConnModel.LastPacketCountPDO;
            _mainModel.PrimaryConnModel.LastPacketCountPDO = newPacketCountPdo;

            var newPacketCountSdo = _mainModel.CounterModel.SDOCsRxPrimaryCounter + _mainModel.CounterModel.SDOCsTxPrimaryCounter + _mainModel.CounterModel.SDOScRxPrimaryCounter + _mainModel.CounterModel.SDOScTxPrimaryCounter;
            _mainModel.PrimaryConnModel.TrafficPerSecondSDO = newPacketCountSdo - _mainModel.PrimaryConnModel.LastPacketCountSDO;
            _mainModel.PrimaryConnModel.LastPacketCountSDO = newPacketCountSdo;

            newPacketCountPdo = _mainModel.CounterModel.PDORxSecondaryCounter + _mainModel.CounterModel.PDOTxSecondaryCounter;
            _mainModel.SecondaryConnModel.TrafficPerSecondPDO = newPacketCountPdo - _mainModel.SecondaryConnModel.LastPacketCountPDO;
            _mainModel.SecondaryConnModel.LastPacketCountPDO = newPacketCountPdo;

            newPacketCountSdo = _mainModel.CounterModel.SDOCsRxSecondaryCounter + _mainModel.CounterModel.SDOCsTxSecondaryCounter + _mainModel.CounterModel.SDOScRxSecondaryCounter + _mainModel.CounterModel.SDOScTxSecondaryCounter;
            _mainModel.SecondaryConnModel.TrafficPerSecondSDO = newPacketCountSdo - _mainModel.SecondaryConnModel.LastPacketCountSDO;
            _mainModel.SecondaryConnModel.LastPacketCountSDO = newPacketCountSdo;
        }

        /// <summary>
        /// Safe to call when no timer exists; setting the field to null lets a later
        /// SetupTrafficPerSecond create a new timer.
        /// </summary>
        private void DisposeTrafficPerSecond()
        {
            if (timerTrafficPerSecond != null)
            {
                timerTrafficPerSecond.Stop();
                timerTrafficPerSecond.Dispose();
                timerTrafficPerSecond = null;
            }
        }

        private void SetupProtocolTransmitting()
        {
            //setup timer
            timerProtocolTransmitting = new System.Timers.Timer(2500);
            // Every 2.5 s all transmitting flags are cleared, so a flag that was set stays true
            // for at most 2.5 s after the last set.
            timerProtocolTransmitting.Elapsed += OnProtocolTransmittingTimerElapsed;
            timerProtocolTransmitting.AutoReset = true;

            timerProtocolTransmitting.Start();
        }

        /// <summary>
        /// Clears the flags on each tick; the tick does no other work.
        /// </summary>
        private void OnProtocolTransmittingTimerElapsed(object sender, System.Timers.ElapsedEventArgs eventArgs)
        {
            StopTransmitting();
        }

        /// <summary>
        /// Clears the flags before stopping the timer, so no transmitting flag stays true after a
        /// disconnect.
        /// </summary>
        private void DisposeProtocolTransmitting()
        {
            // Runs even when no timer exists, so both disconnect paths always leave the flags
            // false.
            StopTransmitting();

            if (timerProtocolTransmitting != null)
            {
                timerProtocolTransmitting.Stop();
                timerProtocolTransmitting.Dispose();
                timerProtocolTransmitting = null;
            }
        }

        /// <summary>
        /// Clears the transmitting flag of every packet group tracked by CounterModel at once.
        /// </summary>
        private void StopTransmitting()
        {
            Serilog.Log.Verbose(LogManager.BuildLogMessage("CommunicationController", "Stop Transmitting"));

            // All nine flags are reset together; no single group is kept on.
            _mainModel.CounterModel.IsPDOTransmitting = false;
            _mainModel.CounterModel.IsSDOCsTransmitting = false;
            _mainModel.CounterModel.IsSDOScTransmitting = false;
            _mainModel.CounterModel.IsNMTTransmitting = false;
            _mainModel.CounterModel.IsEMCYTransmitting = false;
            _mainModel.CounterModel.IsSRDOTransmitting = false;
            _mainModel.CounterModel.IsNCPTransmitting = false;
            _mainModel.CounterModel.IsECTransmitting = false;
            _mainModel.CounterModel.IsLSSTransmitting = false;
        }

        /// <summary>
        /// Subscribes to critical ping conditions before ping starts, so a problem found at once is
        /// handled.
        /// </summary>
        private void SetupPingAndBusLoad(ConnectionModel primaryConnModel, ConnectionModel secondaryConnModel)
        {
            // DisposePingAndBusLoad removes this handler on every disconnect, so repeated connects
            // do not attach it more than once.
            PingController.CriticalConditionOccurred += PingController_CriticalConditionOccurred;
            PingController.SetupPing(primaryConnModel, secondaryConnModel);
        }

        /// <summary>
        /// Unsubscribes first and then stops ping, so the disposal cannot raise a fatal error back
        /// into this class.
        /// </summary>
        private void DisposePingAndBusLoad()
        {
            PingController.CriticalConditionOccurred -= PingController_CriticalConditionOccurred;
            PingController.DisposePing();
        }

        /// <summary>
        /// Passes a gateway SDO recognised as a ping reply to the ping controller, together with
        /// the link it arrived on.
        /// </summary>
        private void RecievePing(CanPacket canPacket, ConnectionModel originConnModel)
        {
            PingController.ReceivePing(canPacket, originConnModel);
        }
        
        /// <summary>
        /// Called at the start of each connect to clear the ping data of that link only.
        /// </summary>
        private void ResetPing(ConnectionModel connModel)
        {
            PingController.ResetPing(connModel);
        }

        /// <summary>
        /// Ping or bus-load trouble is handled like a connection loss: it is logged with the link
        /// and its message, then passed to FatalErrorHandler.
        /// </summary>
        private void PingController_CriticalConditionOccurred(object sender, CriticalConditionEventArgs e)
        {
            Serilog.Log.Error(LogManager.BuildLogMessage("CommunicationController.PingController_CriticalConditionOccurred", e.ConnModel.Connection, e.ErrorMsg));
            // The event names the affected link, so its StatusMsg receives the ping controller's
            // message.
            FatalErrorHandler(e.ErrorMsg, e.ConnModel);
        }
    }
}
