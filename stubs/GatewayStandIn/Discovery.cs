// Stand-in for an Ethernet CAN gateway device: UDP discovery responder.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GatewayStandIn
{
    /// <summary>
    /// Listens on UDP 0.0.0.0:15000 (shared with other stand-ins) and answers "BEH\r\n" to the
    /// sender's port 15001 with the device type, MAC address and firmware version.
    /// </summary>
    public sealed class Discovery
    {
        private const int ListenPort = 15000;
        private const int AnswerPort = 15001;

        private readonly Options options;

        /// <summary>
        /// Creates the responder.
        /// </summary>
        /// <param name="options">The options of this gateway.</param>
        public Discovery(Options options)
        {
            this.options = options;
        }

        /// <summary>
        /// Binds and answers requests forever (runs on its own thread).
        /// </summary>
        public void Run()
        {
            Socket listen = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            listen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listen.Bind(new IPEndPoint(IPAddress.Any, ListenPort));
            Socket answer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            answer.Bind(new IPEndPoint(this.options.Ip, 0));
            Program.Print("DISCOVERY " + this.options.Ip);

            string mac = string.Join(":", Array.ConvertAll(this.options.Mac, b => b.ToString("x2")));
            byte[] text = Encoding.ASCII.GetBytes(
                this.options.Type + " MAC:" + mac + " FW:" + this.options.Firmware.ToString("X4") + "\r\n");
            byte[] buffer = new byte[1500];
            while (true)
            {
                try
                {
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int n = listen.ReceiveFrom(buffer, ref sender);
                    if (Encoding.ASCII.GetString(buffer, 0, n) == "BEH\r\n")
                    {
                        answer.SendTo(text, new IPEndPoint(((IPEndPoint)sender).Address, AnswerPort));
                    }
                }
                catch (SocketException)
                {
                    // Ignore a failed datagram and keep listening.
                }
            }
        }
    }
}
