// Stand-in for an Ethernet CAN gateway device: TCP frame server (13-byte frames).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GatewayStandIn
{
    /// <summary>
    /// Serves one TCP client at a time: prints every received frame, answers SDO requests and
    /// sends the TPDOs of the simulated nodes about every 100 ms while the client is connected.
    /// </summary>
    public sealed class FrameServer
    {
        private const int FrameSize = 13;

        private readonly Options options;
        private readonly Gateway gateway;

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="options">The options of this gateway.</param>
        /// <param name="gateway">The SDO server and bus nodes.</param>
        public FrameServer(Options options, Gateway gateway)
        {
            this.options = options;
            this.gateway = gateway;
        }

        /// <summary>
        /// Accepts and serves clients forever.
        /// </summary>
        public void Run()
        {
            TcpListener listener = new TcpListener(this.options.Ip, this.options.Port);
            listener.Start();
            Program.Print("LISTENING " + this.options.Ip + ":" + this.options.Port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    this.Serve(client);
                }
            }
        }

        private static void Send(NetworkStream stream, object sendLock, uint cobId, byte[] data)
        {
            byte[] frame = new byte[FrameSize];
            BinaryPrimitives.WriteUInt32LittleEndian(frame, cobId);
            frame[4] = 8;
            data.CopyTo(frame, 5);
            lock (sendLock)
            {
                stream.Write(frame, 0, FrameSize);
            }
        }

        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            object sendLock = new object();
            Timer timer = new Timer(
                _ =>
                {
                    try
                    {
                        foreach (KeyValuePair<uint, byte[]> pdo in this.gateway.NextPdos())
                        {
                            Send(stream, sendLock, pdo.Key, pdo.Value);
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
                    {
                        // The client is gone; the reading side notices and stops this timer.
                    }
                },
                null,
                100,
                100);
            try
            {
                byte[] frame = new byte[FrameSize];
                while (true)
                {
                    stream.ReadExactly(frame, 0, FrameSize);
                    uint cobId = BinaryPrimitives.ReadUInt32LittleEndian(frame);
                    int length = Math.Min((int)frame[4], 8);
                    StringBuilder line = new StringBuilder("RX " + cobId.ToString("X3") + " [" + frame[4] + "]");
                    for (int i = 0; i < length; i++)
                    {
                        line.Append(' ').Append(frame[5 + i].ToString("X2"));
                    }

                    Program.Print(line.ToString());
                    byte[] data = new byte[8];
                    Array.Copy(frame, 5, data, 0, length);
                    byte[] response = this.gateway.Handle(cobId, data, out uint responseCobId);
                    if (response != null)
                    {
                        Send(stream, sendLock, responseCobId, response);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is EndOfStreamException || ex is ObjectDisposedException)
            {
                // Client disconnected; go back to accepting.
            }
            finally
            {
                using (ManualResetEvent done = new ManualResetEvent(false))
                {
                    timer.Dispose(done);
                    done.WaitOne();
                }
            }
        }
    }
}
