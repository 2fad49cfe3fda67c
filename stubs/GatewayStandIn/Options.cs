// Stand-in for an Ethernet CAN gateway device: command line options.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace GatewayStandIn
{
    /// <summary>
    /// Settings of one simulated gateway, read from <c>--name value</c> pairs.
    /// </summary>
    public sealed class Options
    {
        /// <summary>Address to listen on (TCP) and to answer discovery from.</summary>
        public IPAddress Ip { get; private set; }

        /// <summary>TCP port of the frame server.</summary>
        public int Port { get; private set; } = 7235;

        /// <summary>The gateway's own CANopen node id.</summary>
        public int NodeId { get; private set; } = 126;

        /// <summary>Product code (object 0x1018/2).</summary>
        public uint ProductCode { get; private set; } = 47;

        /// <summary>Firmware version, major in the high byte, minor in the low byte.</summary>
        public uint Firmware { get; private set; } = 0x0110;

        /// <summary>Serial number (object 0x1018/4).</summary>
        public uint Serial { get; private set; } = 1000;

        /// <summary>MAC address bytes, first written byte first.</summary>
        public byte[] Mac { get; private set; } = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };

        /// <summary>Licence UID, 10 bytes.</summary>
        public byte[] Uid { get; private set; }

        /// <summary>Node ids of the simulated bus nodes.</summary>
        public List<int> Nodes { get; } = new List<int>();

        /// <summary>Bus load in percent.</summary>
        public uint BusLoad { get; private set; }

        /// <summary>CAN status register.</summary>
        public uint CanStatus { get; private set; }

        /// <summary>Device type text of the discovery answer.</summary>
        public string Type { get; private set; } = "CAN-GW";

        /// <summary>
        /// Parses the command line; throws <see cref="ArgumentException"/> on any problem.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>The parsed options.</returns>
        public static Options Parse(string[] args)
        {
            Options o = new Options();
            string uid = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                string name = args[i];
                if (i + 1 >= args.Length)
                {
                    throw new ArgumentException("missing value for " + name);
                }

                string v = args[i + 1];
                switch (name)
                {
                    case "--ip": o.Ip = IPAddress.Parse(v); break;
                    case "--port": o.Port = (int)Number(v); break;
                    case "--node-id": o.NodeId = (int)Number(v); break;
                    case "--product-code": o.ProductCode = Number(v); break;
                    case "--firmware": o.Firmware = Number(v); break;
                    case "--serial": o.Serial = Number(v); break;
                    case "--mac": o.Mac = Hex(v.Replace(":", string.Empty), 6, name); break;
                    case "--uid": uid = v; break;
                    case "--bus-load": o.BusLoad = Number(v); break;
                    case "--can-status": o.CanStatus = Number(v); break;
                    case "--type": o.Type = v; break;
                    case "--nodes":
                        foreach (string n in v.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        {
                            o.Nodes.Add((int)Number(n.Trim()));
                        }

                        break;
                    default: throw new ArgumentException("unknown option " + name);
                }
            }

            if (o.Ip == null)
            {
                throw new ArgumentException("--ip is required");
            }

            o.Uid = Hex(uid ?? o.Serial.ToString("X20", CultureInfo.InvariantCulture), 10, "--uid");
            return o;
        }

        private static uint Number(string v)
        {
            return v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(v.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(v, NumberStyles.None, CultureInfo.InvariantCulture);
        }

        private static byte[] Hex(string text, int count, string name)
        {
            if (text.Length != count * 2)
            {
                throw new ArgumentException("bad value for " + name);
            }

            return Convert.FromHexString(text);
        }
    }
}
