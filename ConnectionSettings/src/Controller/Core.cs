using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;

namespace ConnectionSettings.Controller {

    /// <summary>
    /// Runs a gateway search or an IP configuration as one blocking call: it broadcasts a request
    /// from every local address, collects answers for searchTimeout ms and then reports to the
    /// observer.
    /// </summary>
    class Core {


        
        /// <summary>
        /// Default time (in ms) that we listen for responses after we search for MAC addresses.
        /// </summary>
        private const Int32 DEFAULT_SEARCHTIMEOUT = 2000;
        /// <summary>
        /// Size of the buffer used for receiving from a socket. Set to 100, because a SearchResponse like "BEH\r\nMAC:2B2C06FF9936\r\n" is short. The small buffer ensures fast execution.
        /// </summary>
        private const Int32 RECV_BUFFER_SIZE = 100;
        
        // the ports that we send to and receive from 
        private const Int32 REMOTEPORT = 15000;
        /// <summary>
        /// Answers come back to this port, so it must differ from the send port; both sockets are
        /// bound on the same machine at once.
        /// </summary>
        private const Int32 LOCALRECEIVEPORT = 15001;
        private const Int32 LOCALSENDPORT = 15002;


        // Communication over UDP broadcast needs several sockets, connected with several IPEndPoints.
        
        // remote endpoint (broadcast)
        private IPEndPoint ipRemoteBroadcastEndPoint;       //we use an IPEndpoint and an Endpoint because a receiveFrom call returns an Endpoint, but a Socket.Bind call requires an IPEndpoint.
        /// <summary>
        /// Passed by ref to BeginReceiveFrom, so it has to be a field rather than a local.
        /// </summary>
        private EndPoint remoteBroadcastEndPoint;
        //local endpoints
        private IPEndPoint ipLocalReceiveEndpoint;          // Because of odd network configurations, there are several endpoints, that the broadcast command can be sent from. But from all these endpoints we listen for response on the same port.
                                                            // the many endpoints that the broadcast can be sent from:
        private IPEndPoint[] ipLocalSendEndpoints;

        // sockets
        private Socket sendSocket;                          // the socket which we send the UDP broadcasts from
        private Socket receiveSocket;

        /// <summary>
        /// Shared by the search and config receive callbacks; only one operation may run at a time,
        /// or they overwrite each other's data.
        /// </summary>
        private byte[] receiveBuffer;

        private List<IPAddress> localIpAddresses;           // list of local IP adresses the currently running machine has
        private List<Exception> errors;                     // network errors we encounter throughout class and method lifetime.


        /// <summary>
        /// Filled by the receive callback on a pool thread while StartSearch sleeps; it is read
        /// only after isReceiving is cleared.
        /// </summary>
        private List<UdpResponse> searchResponses;

        // observer thats notified when search is finished
        private ICoreObserver observer;

        // listening timeout for up coming responses (in ms)
        private int searchTimeout;
        // indicates whether we are still waiting for UDP responses.
        private bool isReceiving;

        private string searchRequest = "BEH\r\n";
        /// <summary>
        /// Kept in a field so the sent text can be compared with the echoed answer after the wait.
        /// </summary>
        private string configureRequest;
        /// <summary>
        /// Cleared at the start of each configuration, so only an answer to this run counts.
        /// </summary>
        private string configureResponse;

        public Core(ICoreObserver observer) {
            this.observer = observer;
            this.receiveBuffer = new byte[RECV_BUFFER_SIZE];
            // gather the network addresses which are not loopback
            this.localIpAddresses = new List<System.Net.IPAddress>();
            // Covers every non-loopback IPv4 host address, the only ones the IPv4 send socket can
            // bind.
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList) {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !ip.Equals(IPAddress.Loopback))
                {
                    localIpAddresses.Add(ip);
                }
            }
            // add local port info to the IPEndpointS
            this.ipLocalSendEndpoints = new IPEndPoint[this.localIpAddresses.Count];
            // One send endpoint per local address, so the broadcast leaves through every interface
            // and not just the default route.
            for (Int32 i = 0; i < this.localIpAddresses.Count; i++) {
                this.ipLocalSendEndpoints[i] = new IPEndPoint(this.localIpAddresses[i], LOCALSENDPORT);
            }
            // other endpoints
            this.ipRemoteBroadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, REMOTEPORT);   // this is maybe not correct, it would make more sense to broadcast to the subnet address
            this.remoteBroadcastEndPoint = ipRemoteBroadcastEndPoint;                       // convert from Ipendpoint to Endpoint, because the receiveFrom call requires the latter

            // local receive endpoint
            this.ipLocalReceiveEndpoint = new IPEndPoint(IPAddress.Any, LOCALRECEIVEPORT);
            
            this.errors = new List<Exception>();
            this.searchTimeout = DEFAULT_SEARCHTIMEOUT;
        }

        /// <summary>
        /// Start the UDP broadcast search for MAC addresses and adjacent infos. The search takes search_timeout milliseconds.
        /// </summary>
        public void StartSearch() {
            // A fresh list per search, so results from an earlier run are never mixed in.
            this.searchResponses = new List<UdpResponse>();
            try {
                // start listening
                this.receiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Binding to Any on the fixed receive port fails if another instance or a second
                // search already holds it; the failure ends up in errors.
                this.receiveSocket.Bind(this.ipLocalReceiveEndpoint);
                this.receiveSocket.EnableBroadcast = true;

                // form byte array
                byte[] requestbuffer = Encoding.ASCII.GetBytes(this.searchRequest);
                // Must be set before the first receive is posted, because the callback drops
                // packets while this is false.
                this.isReceiving = true;
                // wait for first response, so we don't miss some on the start of the broadcast
                this.receiveSocket.BeginReceiveFrom(this.receiveBuffer, 0, RECV_BUFFER_SIZE, SocketFlags.None, ref this.remoteBroadcastEndPoint, new AsyncCallback(this.udpReceiveCallback_Search), null);

                // send UDP broadcasts
                Console.WriteLine("Searching on Ethernet Interfaces: ");
                // A failure on one interface is recorded and the loop moves on, so a single bad
                // adapter does not stop the search.
                for (Int32 i = 0; i < this.ipLocalSendEndpoints.Length; i++) {
                     Console.WriteLine(" - " + this.ipLocalSendEndpoints[i].Address.ToString());
                    try {
                        this.sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        this.sendSocket.EnableBroadcast = true;
                        this.sendSocket.Bind(this.ipLocalSendEndpoints[i]);
                        this.sendSocket.SendTo(requestbuffer, this.ipRemoteBroadcastEndPoint);
                        this.sendSocket.Close();
                    } catch (Exception e) {
                        this.sendSocket?.Close();
                        this.errors.Add(e);
                    }
                }
                Console.WriteLine();
                // after all packets are sent, we wait a while for all responses to be received
                Thread.Sleep(this.searchTimeout);

                // from this point on: no more repsponses shall be received. we are DONE
                lock (this.searchResponses) {
                    this.isReceiving = false;
                }
                
                // Matches a MAC written with colons, for example "2B:2C:06:FF:99:36", from a word
                // boundary on, so the "AC" of "MAC:" is not taken; responses without one are listed
                // as invalid and get no MACAddress.
                System.Text.RegularExpressions.Regex macRegex = new System.Text.RegularExpressions.Regex( @"\b(([A-F]|[a-f]|[0-9]){2}:){5}([A-F]|[a-f]|[0-9]){2}");
                // The first run of three or more digits counts as the firmware number, which could
                // also be digits taken from the MAC.
                System.Text.RegularExpressions.Regex fwRegex = new System.Text.RegularExpressions.Regex("([0-9]{3,})");
                // Everything before "MAC:" on the first line is the device type; with no prefix it
                // stays "".
                System.Text.RegularExpressions.Regex typeRegex = new System.Text.RegularExpressions.Regex("^(.+)MAC:");
                

                if (this.searchResponses.Count == 0) {
                    Console.Out.WriteLine("No responses received.");
                } else {
                    Console.WriteLine("Found Devices: ");
                }
                

                // List all responses and MAC adresses.
                foreach (UdpResponse response in this.searchResponses)
                {
                    
                                                                                    
                    // Responses stay in the list handed to the observer even when no MAC is found.
                    if (macRegex.IsMatch(response.RawUdpData)) {
                        string mac = macRegex.Match(response.RawUdpData).Value;
                        response.MACAddress = mac;
                        string fw;
                        if (fwRegex.IsMatch(response.RawUdpData)) {
                            fw = fwRegex.Match(response.RawUdpData).Value;
                        } else {
                            fw = "n.a.";
                        }
                        if (typeRegex.IsMatch(response.RawUdpData))
                        {
                            response.DeviceType = typeRegex.Match(response.RawUdpData).Groups[1].Value.Trim();
                        }
                            response.Firmware = fw;
                        Console.Out.WriteLine("MAC Address: " + mac + " IP Address: " + response.IPAddress.ToString() + " FirmwareVersion " + fw);
                    } else {
                        Console.Out.WriteLine("Invalid Response: " + response.RawUdpData);
                    }                   
                }              
            } catch (SocketException se) {
                this.errors.Add(se);
            } catch (Exception e) {
                this.errors.Add(e);
                this.isReceiving = false;
            } finally {
                // cleanup
                try {
                    // sendSocket is null when there is no interface; the receive socket is closed
                    // all the same.
                    this.sendSocket?.Close();
                    this.sendSocket = null;
                    this.receiveSocket.Close();
                    this.receiveSocket = null;
                } catch (Exception) { }
                // Always called, even after a failure, so the observer learns that the search has
                // ended.
                this.observer.finishedSearching(this.searchResponses);
            }
        }

        /// <summary>
        /// Runs on a pool thread for each datagram. It re-posts itself until isReceiving is false
        /// or sendSocket is null.
        /// </summary>
        private void udpReceiveCallback_Search (IAsyncResult asyn) {
            // if we are not waiting for any more packets or the sockets are not created, we return
            if (!this.isReceiving || this.sendSocket == null) { return; }
            try {
                EndPoint sender = new IPEndPoint(IPAddress.Broadcast, LOCALRECEIVEPORT);
                Int32 length;
                if ((length = this.receiveSocket.EndReceiveFrom(asyn, ref sender)) > 0) {
                    string respData = Encoding.ASCII.GetString(this.receiveBuffer, 0, length);
                    // If there is a \0, cut everything afterwards away
                    if (respData.Contains("\0")) {
                        // Drops padding after a NUL, so two answers that differ only in trailing
                        // bytes count as one.
                        respData = respData.Substring(0, respData.IndexOf('\0'));
                    }
                    UdpResponse response = new UdpResponse(respData, ((IPEndPoint) sender).Address);
                    // List.Contains uses the IEquatable Equals, so a device answering on several
                    // interfaces is listed once per distinct text and sender.
                    lock (this.searchResponses) {
                        if (this.isReceiving && !this.searchResponses.Contains(response)) {
                            this.searchResponses.Add(response);
                        }
                    }
                }
            } catch (Exception e) {
                this.errors.Add(e);
            } finally {
                // ask for more responses, unless the search has closed the socket meanwhile
                try {
                    this.receiveSocket?.BeginReceiveFrom(this.receiveBuffer, 0, RECV_BUFFER_SIZE, SocketFlags.None, ref this.remoteBroadcastEndPoint, new AsyncCallback(this.udpReceiveCallback_Search), null);
                } catch (ObjectDisposedException) { }
            }
        }

        public void StartConfiguration(string macAddressWithColons, IPAddress ipAddress, IPAddress subnetmask, IPAddress gateway, bool useDhcp)
        {
           
            bool success = false;
            bool configsyntaxerror = false;
            configureResponse = null;

            try {
                // form configure request string
                configureRequest = "MAC:" + convertToPureMac(macAddressWithColons) +
                    ":SN:" + IpToHex(ipAddress) +
                    ":" + IpToHex(subnetmask) +
                    ":" + IpToHex(gateway) +
                    ":" + (useDhcp?"1":"0") +
                    "\r\n";

                // start listening
                this.receiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // The same fixed receive port as the search, so the two must not run at the same
                // time.
                this.receiveSocket.Bind(this.ipLocalReceiveEndpoint);
                this.receiveSocket.EnableBroadcast = true;

                // form byte array
                byte[] requestbuffer = Encoding.ASCII.GetBytes(this.configureRequest);
                this.isReceiving = true;
                // wait for first response, so we don't miss some on the start of the broadcast
                this.receiveSocket.BeginReceiveFrom(this.receiveBuffer, 0, RECV_BUFFER_SIZE, SocketFlags.None, ref this.remoteBroadcastEndPoint, new AsyncCallback(this.udpReceiveCallback_Config), null);

                // send UDP broadcasts
                Console.WriteLine("Sending Configuration Request on Ethernet Interfaces: ");
                // Unlike the search, a failure on any interface here stops the whole configuration
                // and goes to errors.
                for (Int32 i = 0; i < this.ipLocalSendEndpoints.Length; i++)
                {
                    Console.WriteLine(" - " + this.ipLocalSendEndpoints[i].Address.ToString());
                    this.sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    this.sendSocket.EnableBroadcast = true;
                    this.sendSocket.Bind(this.ipLocalSendEndpoints[i]);
                    this.sendSocket.SendTo(requestbuffer, this.ipRemoteBroadcastEndPoint);
                    this.sendSocket.Close();
                }
                Console.WriteLine();
                // after all packets are sent, we wait a while for all responses to be received
                Thread.Sleep(this.searchTimeout);

                // from this point on: no more repsponses shall be received. we are DONE
                this.isReceiving = false;
                // null means no datagram arrived within searchTimeout.
                if (configureResponse == null) {
                    Console.WriteLine("The device with MAC address " + macAddressWithColons + " did not answer (please check MAC)");
                } else if (configureResponse.ToLower().Equals(configureRequest.ToLower()))
                {
                    success = true;
                    if(useDhcp)
                    {
                        Console.WriteLine("IP settings successfully configured. Because of enabled DHCP it can take a minute till the device is ready again.");
                    } else
                    {
                        Console.WriteLine("IP settings successfully configured.");
                    }
                } else {
                    configsyntaxerror = true;
                    Console.WriteLine("The Device probably did not acknowledge config. It returned \"" + configureResponse + "\"");
                }
            } catch (SocketException se) {
                this.errors.Add(se);
            } catch (Exception e) {
                this.errors.Add(e);
                this.isReceiving = false;
            } finally {
                // cleanup
                try {
                    this.sendSocket?.Close();
                    this.sendSocket = null;
                    this.receiveSocket.Close();
                    this.receiveSocket = null;
                } catch (Exception) { }
                this.observer.finishedConfig(success, configsyntaxerror);
            }
        }

        /// <summary>
        /// Reads only one datagram and does not post another receive, so only the first answer
        /// counts.
        /// </summary>
        private void udpReceiveCallback_Config (IAsyncResult asyn) {
            // if we are not waiting for any more packets or the sockets are not created, we return
            if (!this.isReceiving || this.sendSocket == null) { return; }
            try {
                EndPoint sender = new IPEndPoint(IPAddress.Broadcast, LOCALRECEIVEPORT);
                Int32 length;
                if ((length = this.receiveSocket.EndReceiveFrom(asyn, ref sender)) > 0) {
                    string respData = Encoding.ASCII.GetString(this.receiveBuffer, 0, length);
                    // If there is a \0, cut everything afterwards away
                    if (respData.Contains("\0")) {
                        respData = respData.Substring(0, respData.IndexOf('\0'));
                    }
                    // Stores the answer from any sender; the MAC check relies on the echoed text
                    // matching.
                    configureResponse = respData;
                }
            } catch (Exception e) {
                this.errors.Add(e);
            } 
        }

        /// <summary>
        /// Values below 1000 ms, -1 among them, are ignored and the current timeout is kept.
        /// </summary>
        public void SetSearchTimeout(Int32 timeout) {
            if (timeout == -1 || timeout < 1000) {
                return;
            }
            this.searchTimeout = timeout;
        }



        private string IpToHex(IPAddress ip)
        {
            StringBuilder hexip = new StringBuilder();
            string[] parts = ip.ToString().Split('.');
            foreach(String part in parts) {
                string hex = Convert.ToString(Int32.Parse(part), 16).PadLeft(2,'0');
                hexip.Append(hex);
            }
            return hexip.ToString().ToUpper();
        }

        /// <summary>
        /// Removes the colons: "2B:2C:06:FF:99:36" -&gt; "2B2C06FF9936".
        /// </summary>
        public string convertToPureMac(string macAddress)
        {
            string[] bytes = macAddress.Split(':');
            StringBuilder mac = new StringBuilder();
            for(int i = 0; i < bytes.Length; i ++) {
                mac.Append(bytes[i]);
            }
            return mac.ToString();
        }

        public List<Exception> getErrors() {
            return this.errors;
        }


    }
}
