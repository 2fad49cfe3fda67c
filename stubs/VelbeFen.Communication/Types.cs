// Stand-in: working replacement of the maker's CAN communication library, called members only.
using System;
using System.Net;

namespace VelbeFen.Communication
{
    /// <summary>
    /// The transports a CanOpen instance can use; only CanOverHorch (TCP to an Ethernet CAN
    /// gateway) is implemented here.
    /// </summary>
    public enum CanTransportProtocolType
    {
        CanOverHorch,
        CanOverHid,
        CanOverBep2
    }

    /// <summary>
    /// Base of the transport settings handed to CanOpen.Connect.
    /// </summary>
    public abstract class CommunicationSettingsBase
    {
    }

    /// <summary>
    /// Address of an Ethernet CAN gateway.
    /// </summary>
    public class CommTcpIpSettings : CommunicationSettingsBase
    {
        /// <summary>
        /// Creates the settings for the gateway at ipAddress:port.
        /// </summary>
        public CommTcpIpSettings(IPAddress ipAddress, ushort port)
        {
            this.IPAddress = ipAddress;
            this.Port = port;
        }

        /// <summary>
        /// The gateway's address.
        /// </summary>
        public IPAddress IPAddress { get; }

        /// <summary>
        /// The gateway's TCP port.
        /// </summary>
        public ushort Port { get; }
    }

    /// <summary>
    /// One CAN frame: 11-bit COB-ID and up to 8 data bytes.
    /// </summary>
    public class CanPacket
    {
        /// <summary>
        /// The frame's identifier.
        /// </summary>
        public int CobId { get; set; }

        /// <summary>
        /// Always 8 bytes; DataLength of them are used.
        /// </summary>
        public byte[] Data { get; set; } = new byte[8];

        /// <summary>
        /// Number of used data bytes (0 to 8).
        /// </summary>
        public int DataLength { get; set; }
    }

    /// <summary>
    /// A received frame as the library reports it.
    /// </summary>
    public class CanRxMessage
    {
        /// <summary>
        /// Wraps a received frame.
        /// </summary>
        public CanRxMessage(CanPacket canPacket)
        {
            this.CanPacket = canPacket;
        }

        /// <summary>
        /// The received frame.
        /// </summary>
        public CanPacket CanPacket { get; }
    }

    /// <summary>
    /// Data of the AsyncCanRx event.
    /// </summary>
    public class AsyncCanRxEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data for one received frame.
        /// </summary>
        public AsyncCanRxEventArgs(CanRxMessage canPacket)
        {
            this.CanPacket = canPacket;
        }

        /// <summary>
        /// The received message; its CanPacket is the frame.
        /// </summary>
        public CanRxMessage CanPacket { get; }
    }

    /// <summary>
    /// Data of the RxError event.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data for a receive failure.
        /// </summary>
        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// What went wrong.
        /// </summary>
        public Exception Exception { get; }
    }
}
