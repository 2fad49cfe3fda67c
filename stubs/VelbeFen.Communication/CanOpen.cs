// Stand-in: working replacement of the maker's CAN communication library, called members only.
// Wire format to the gateway: each frame is 13 bytes, COB-ID (uint32 little endian), length
// (1 byte), 8 data bytes. COB-ID 0xFFFFFFFF is a control frame; the one sent after connecting
// carries the CAN bit rate in kbit/s (uint32 little endian) in its data.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace VelbeFen.Communication
{
    /// <summary>
    /// A CANopen link to one Ethernet CAN gateway over TCP: frames in both directions and
    /// expedited SDO transfers (request 0x600 + node, response 0x580 + node, abort 0x80).
    /// </summary>
    public class CanOpen
    {
        /// <summary>
        /// COB-ID of the control frame that carries the bit rate.
        /// </summary>
        public const uint ControlFrameCobId = 0xFFFFFFFF;

        /// <summary>
        /// Bytes of one frame on the wire.
        /// </summary>
        public const int FrameSize = 13;

        private const int SdoRequestBase = 0x600;
        private const int SdoResponseBase = 0x580;
        private const byte SdoAbort = 0x80;

        private readonly object sendLock = new object();
        private readonly object sdoLock = new object();
        private TcpClient client;
        private NetworkStream stream;
        private volatile bool stopped;
        private PendingSdo pendingSdo;

        /// <summary>
        /// Creates an unconnected link for the given transport.
        /// </summary>
        public CanOpen(CanTransportProtocolType canProtocolType)
        {
            this.CanProtocolType = canProtocolType;
        }

        /// <summary>
        /// Every received frame, on the receive thread.
        /// </summary>
        public event EventHandler<AsyncCanRxEventArgs> AsyncCanRx;

        /// <summary>
        /// The gateway closed the connection while the link was not stopped.
        /// </summary>
        public event EventHandler ConnectionLost;

        /// <summary>
        /// Receiving failed while the link was not stopped.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> RxError;

        /// <summary>
        /// The transport this link was made for.
        /// </summary>
        public CanTransportProtocolType CanProtocolType { get; }

        /// <summary>
        /// The open transport; null unless connected.
        /// </summary>
        public TcpClient CanTransportProt => this.client;

        /// <summary>
        /// How long a TCP connect may take, in ms.
        /// </summary>
        public int ConnectTimeout { get; set; } = 3000;

        /// <summary>
        /// How long a blocking SDO transfer waits for its answer, in ms.
        /// </summary>
        public int SdoTimeout { get; set; } = 300;

        /// <summary>
        /// Opens the TCP connection, sends the bit rate and starts receiving; throws
        /// SocketException when the gateway cannot be reached.
        /// </summary>
        public void Connect(CommunicationSettingsBase settings, int baudrateKbit)
        {
            var tcpSettings = (CommTcpIpSettings)settings;
            var newClient = new TcpClient { NoDelay = true };
            try
            {
                if (!newClient.ConnectAsync(tcpSettings.IPAddress, tcpSettings.Port).Wait(this.ConnectTimeout))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
            }
            catch (Exception e)
            {
                newClient.Dispose();
                ExceptionDispatchInfo.Capture(e is AggregateException ? e.InnerException : e).Throw();
            }

            this.stopped = false;
            this.stream = newClient.GetStream();
            this.client = newClient;
            this.SendFrame(ControlFrameCobId, BitConverter.GetBytes((uint)baudrateKbit), 4);
            NetworkStream receiveStream = this.stream;
            new Thread(() => this.Receive(receiveStream)) { IsBackground = true, Name = "CanOpen Rx" }.Start();
        }

        /// <summary>
        /// Closes the connection; no event is raised for it.
        /// </summary>
        public void Stop()
        {
            this.stopped = true;
            this.client?.Close();
            this.client = null;
            this.stream = null;
        }

        /// <summary>
        /// Sends one frame.
        /// </summary>
        public void SendCan(int cobId, byte[] data, int length)
        {
            this.SendFrame((uint)cobId, data, length);
        }

        /// <summary>
        /// Sends an SDO upload request and does not wait for the answer, which arrives through
        /// AsyncCanRx.
        /// </summary>
        public void UnattendedSdoUl(int nodeId, int index, int subindex)
        {
            this.SendCan(SdoRequestBase + nodeId, SdoRequest(0x40, index, subindex, 0), 8);
        }

        /// <summary>
        /// Reads an object by expedited SDO upload and waits for the answer; throws
        /// TimeoutException without an answer and InvalidOperationException on an abort.
        /// </summary>
        public uint SdoUl(int nodeId, int index, int subindex)
        {
            byte[] response = this.TransferSdo(nodeId, SdoRequest(0x40, index, subindex, 0));
            uint value = BitConverter.ToUInt32(response, 4);
            // Bit 0 says whether bits 2-3 give the number of unused bytes.
            int unusedBytes = (response[0] & 0x01) != 0 ? (response[0] >> 2) & 0x03 : 0;
            return unusedBytes == 0 ? value : value & (uint)((1L << (8 * (4 - unusedBytes))) - 1);
        }

        /// <summary>
        /// Writes an object of size bytes (1 to 4) by expedited SDO download and waits for the
        /// confirmation; throws as SdoUl does.
        /// </summary>
        public void SdoDl(int nodeId, int index, int subindex, uint value, int size)
        {
            this.TransferSdo(nodeId, SdoRequest((byte)(0x23 | ((4 - size) << 2)), index, subindex, value));
        }

        private static byte[] SdoRequest(byte command, int index, int subindex, uint value)
        {
            byte[] data = new byte[8];
            data[0] = command;
            data[1] = (byte)index;
            data[2] = (byte)(index >> 8);
            data[3] = (byte)subindex;
            BitConverter.GetBytes(value).CopyTo(data, 4);
            return data;
        }

        private byte[] TransferSdo(int nodeId, byte[] request)
        {
            lock (this.sdoLock)
            {
                var pending = new PendingSdo(SdoResponseBase + nodeId, request);
                this.pendingSdo = pending;
                try
                {
                    this.SendCan(SdoRequestBase + nodeId, request, 8);
                    if (!pending.Answered.Wait(this.SdoTimeout))
                    {
                        throw new TimeoutException($"SDO timeout: node {nodeId}, object 0x{request[2]:X2}{request[1]:X2}/{request[3]}");
                    }
                }
                finally
                {
                    this.pendingSdo = null;
                }
                if (pending.Response[0] == SdoAbort)
                {
                    throw new InvalidOperationException($"SDO abort 0x{BitConverter.ToUInt32(pending.Response, 4):X8}: node {nodeId}, object 0x{request[2]:X2}{request[1]:X2}/{request[3]}");
                }
                return pending.Response;
            }
        }

        private void SendFrame(uint cobId, byte[] data, int length)
        {
            byte[] frame = new byte[FrameSize];
            BitConverter.GetBytes(cobId).CopyTo(frame, 0);
            frame[4] = (byte)length;
            Array.Copy(data, 0, frame, 5, Math.Min(length, 8));
            lock (this.sendLock)
            {
                NetworkStream sendStream = this.stream ?? throw new InvalidOperationException("Not connected");
                sendStream.Write(frame, 0, FrameSize);
            }
        }

        private void Receive(NetworkStream receiveStream)
        {
            byte[] frame = new byte[FrameSize];
            try
            {
                while (true)
                {
                    int read = 0;
                    while (read < FrameSize)
                    {
                        int count = receiveStream.Read(frame, read, FrameSize - read);
                        if (count == 0)
                        {
                            this.OnClosedByPeer();
                            return;
                        }
                        read += count;
                    }
                    if (BitConverter.ToUInt32(frame, 0) != ControlFrameCobId)
                    {
                        this.OnFrame(new CanPacket { CobId = (int)BitConverter.ToUInt32(frame, 0), DataLength = Math.Min((int)frame[4], 8), Data = frame[5..FrameSize] });
                    }
                }
            }
            catch (IOException e) when (e.InnerException is SocketException se && se.SocketErrorCode == SocketError.ConnectionReset)
            {
                this.OnClosedByPeer();
            }
            catch (Exception e)
            {
                if (!this.stopped)
                {
                    this.RxError?.Invoke(this, new ExceptionEventArgs(e));
                }
            }
        }

        private void OnClosedByPeer()
        {
            if (!this.stopped)
            {
                this.ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnFrame(CanPacket packet)
        {
            PendingSdo pending = this.pendingSdo;
            if (pending != null && pending.Matches(packet))
            {
                pending.Response = packet.Data;
                pending.Answered.Set();
            }
            try
            {
                this.AsyncCanRx?.Invoke(this, new AsyncCanRxEventArgs(new CanRxMessage(packet)));
            }
            catch (Exception e)
            {
                // A fault of a receiver is not a receive error: the link goes on.
                System.Diagnostics.Debug.WriteLine("AsyncCanRx handler failed: " + e);
            }
        }

        /// <summary>
        /// An SDO request that waits for its response or abort.
        /// </summary>
        private class PendingSdo
        {
            private readonly int responseCobId;
            private readonly byte[] request;

            public PendingSdo(int responseCobId, byte[] request)
            {
                this.responseCobId = responseCobId;
                this.request = request;
            }

            public ManualResetEventSlim Answered { get; } = new ManualResetEventSlim();

            public byte[] Response { get; set; }

            /// <summary>
            /// Same node and the same index and subindex as the request.
            /// </summary>
            public bool Matches(CanPacket packet)
            {
                return packet.CobId == this.responseCobId && packet.Data[1] == this.request[1] && packet.Data[2] == this.request[2] && packet.Data[3] == this.request[3];
            }
        }
    }
}
