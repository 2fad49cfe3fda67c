// Stand-in for an Ethernet CAN gateway device: object dictionary, SDO server and bus nodes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace GatewayStandIn
{
    /// <summary>
    /// The gateway's own expedited SDO server plus the simulated nodes on its CAN bus.
    /// </summary>
    public sealed class Gateway
    {
        private const uint AbortNoObject = 0x06020000;
        private const uint AbortReadOnly = 0x06010002;
        private const uint AbortCommand = 0x05040001;
        private const uint NodeDeviceType = 0x00020192;

        private readonly object odLock = new object();
        private readonly Dictionary<int, Entry> objects = new Dictionary<int, Entry>();
        private readonly int nodeId;
        private readonly List<int> nodes;
        private readonly uint[] counters;

        /// <summary>
        /// Builds the object dictionary from the options.
        /// </summary>
        /// <param name="o">The options of this gateway.</param>
        public Gateway(Options o)
        {
            this.nodeId = o.NodeId;
            this.nodes = o.Nodes;
            this.counters = new uint[o.Nodes.Count];
            this.Add(0x1000, 0, 4, false, 0);
            this.Add(0x1018, 2, 4, false, o.ProductCode);
            this.Add(0x1018, 3, 4, false, o.Firmware);
            this.Add(0x1018, 4, 4, false, o.Serial);
            this.Add(0x21A0, 3, 2, false, o.CanStatus);
            for (int i = 0; i < 3; i++)
            {
                this.Add(0x21A1, (byte)(i + 1), 2, false, (uint)((o.Mac[4 - (2 * i)] << 8) | o.Mac[5 - (2 * i)]));
            }

            for (int j = 0; j < 5; j++)
            {
                this.Add(0x21A2, (byte)(j + 1), 2, false, (uint)((o.Uid[2 * j] << 8) | o.Uid[(2 * j) + 1]));
            }

            for (int k = 1; k <= 4; k++)
            {
                this.Add(0x21A3, (byte)k, 4, true, 0);
            }

            this.Add(0x21A4, 0, 2, true, 10);
            if (o.ProductCode == 53 || o.ProductCode == 59)
            {
                this.Add(0x3220, 0x10, 2, false, o.BusLoad);
                this.Add(0x4220, 0x10, 2, false, o.BusLoad);
            }
        }

        /// <summary>
        /// Handles one frame from the client.
        /// </summary>
        /// <param name="cobId">COB-ID of the frame.</param>
        /// <param name="data">The 8 data bytes.</param>
        /// <param name="responseCobId">COB-ID of the response (0x580 + node).</param>
        /// <returns>The 8 data bytes of the SDO response, or null when nothing answers.</returns>
        public byte[] Handle(uint cobId, byte[] data, out uint responseCobId)
        {
            responseCobId = cobId - 0x600 + 0x580;
            if (cobId == 0x600 + (uint)this.nodeId)
            {
                return this.Serve(data);
            }

            if (cobId > 0x600 && cobId <= 0x67F && this.nodes.Contains((int)(cobId - 0x600)))
            {
                bool known = data[0] == 0x40 && data[1] == 0x00 && data[2] == 0x10 && data[3] == 0;
                return known ? Response(0x43, data, NodeDeviceType) : Response(0x80, data, AbortNoObject);
            }

            return null;
        }

        /// <summary>
        /// Builds the next TPDO1 of every simulated node: COB-ID 0x180 + n, 8 data bytes.
        /// </summary>
        /// <returns>Pairs of COB-ID and data.</returns>
        public List<KeyValuePair<uint, byte[]>> NextPdos()
        {
            List<KeyValuePair<uint, byte[]>> frames = new List<KeyValuePair<uint, byte[]>>();
            lock (this.counters)
            {
                for (int i = 0; i < this.nodes.Count; i++)
                {
                    byte[] d = new byte[8];
                    BinaryPrimitives.WriteUInt32LittleEndian(d, this.counters[i]++);
                    d[4] = (byte)this.nodes[i];
                    frames.Add(new KeyValuePair<uint, byte[]>(0x180 + (uint)this.nodes[i], d));
                }
            }

            return frames;
        }

        private static byte[] Response(byte command, byte[] request, uint value)
        {
            byte[] r = new byte[8];
            r[0] = command;
            r[1] = request[1];
            r[2] = request[2];
            r[3] = request[3];
            BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(4), value);
            return r;
        }

        private byte[] Serve(byte[] data)
        {
            byte command = data[0];
            if (command != 0x40 && ((command & 0xE0) != 0x20 || (command & 0x02) == 0))
            {
                return Response(0x80, data, AbortCommand);
            }

            lock (this.odLock)
            {
                if (!this.objects.TryGetValue(Key(BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(1)), data[3]), out Entry e))
                {
                    return Response(0x80, data, AbortNoObject);
                }

                if (command == 0x40)
                {
                    return Response((byte)(0x43 | ((4 - e.Size) << 2)), data, e.Value);
                }

                if (!e.Writable)
                {
                    return Response(0x80, data, AbortReadOnly);
                }

                int size = Math.Min(e.Size, (command & 0x01) != 0 ? 4 - ((command >> 2) & 0x03) : 4);
                uint value = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(4));
                e.Value = size >= 4 ? value : value & ((1u << (8 * size)) - 1);
                return Response(0x60, data, 0);
            }
        }

        private static int Key(int index, byte sub)
        {
            return (index << 8) | sub;
        }

        private void Add(int index, byte sub, int size, bool writable, uint value)
        {
            uint mask = size >= 4 ? uint.MaxValue : (1u << (8 * size)) - 1;
            this.objects[Key(index, sub)] = new Entry { Size = size, Writable = writable, Value = value & mask };
        }

        private sealed class Entry
        {
            public int Size;
            public bool Writable;
            public uint Value;
        }
    }
}
