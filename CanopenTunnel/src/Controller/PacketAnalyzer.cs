using VelbeFen.Communication;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using System;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// Analyzes Canopen Packets to get their packet type, node ID and function code.
    /// </summary>
    /// <remarks>
    /// Functions:<br />
    /// - FunctionCode = COB-ID - NodeId or COB-ID &amp; FC_BitMask<br />
    /// - NodeId = COB-ID - FunctionCode of COB-ID &amp; Node_BitMask<br />
    /// </remarks>
    public static class PacketAnalyzer
    {
        /// <summary>
        /// 0x780 keeps COB-ID bits 7 to 10 and 0x7F keeps bits 0 to 6; e.g. COB-ID 0x185 gives
        /// function code 0x180 and node 5.
        /// </summary>
        private const short FC_BitMask = 0x780;
        private const short Node_BitMask = 0x7F;

        /// <summary>
        /// Identifies the packet type by computing the:<br />
        /// FunctionCode = COB-ID - NodeId<br />
        /// Then associating the FC with specific packets like PDO or SDO(tx/rx)
        /// </summary>
        /// <param name="packet">CanPacket with data needed to compare specific packet type.</param>
        /// <returns>the packettype of the given packet</returns>
        public static PacketType IdentifyPacketType(CanPacket packet)
        {
            int functionCode = GetFunctionCode(packet.CobId);

            // A function code that matches no case falls through to PacketType.Unknown.
            switch ((CobIdExtended)functionCode)
            {
                case CobIdExtended.COBID_FC_NMT:
                    return PacketType.NMT;
                case CobIdExtended.COBID_FC_EMCY:
                    return PacketType.EMCY;
                case CobIdExtended.COBID_FC_SRDO:
                    return PacketType.SRDO;
                case CobIdExtended.COBID_FC_PDO1tx:
                case CobIdExtended.COBID_FC_PDO1rx:
                case CobIdExtended.COBID_FC_PDO2tx:
                case CobIdExtended.COBID_FC_PDO2rx:
                case CobIdExtended.COBID_FC_PDO3tx:
                case CobIdExtended.COBID_FC_PDO3rx:
                case CobIdExtended.COBID_FC_PDO4tx:
                case CobIdExtended.COBID_FC_PDO4rx:
                    return PacketType.PDO;
                // SDOtx maps to server-to-client (SDOsc) and SDOrx to client-to-server (SDOcs).
                case CobIdExtended.COBID_FC_SDOtx:
                    return PacketType.SDOsc;
                case CobIdExtended.COBID_FC_SDOrx:
                    return PacketType.SDOcs;
                case CobIdExtended.COBID_FC_NCP:
                    return PacketType.NCP;
                case CobIdExtended.COBID_FC_ERRCTRL:
                    return PacketType.EC;
                case CobIdExtended.COBID_FC_LSS:
                    return PacketType.LSS;
                default:
                    break;
            }

            return PacketType.Unknown;
        }

        public static int GetFunctionCode(int cobId)
        {
            return cobId & FC_BitMask;
        }

        public static int GetNodeId(int cobId)
        {
            return cobId & Node_BitMask;
        }

        /// <summary>
        /// True only for SDO traffic of either direction whose node ID equals the origin
        /// connection's gateway node.
        /// </summary>
        public static bool IsGatewaySdo(PacketType packetType, CanPacket canPacket, ConnectionModel originConnModel)
        {
            return (packetType == PacketType.SDOcs || packetType == PacketType.SDOsc)
                && GetNodeId(canPacket.CobId) == originConnModel.GatewayNodeId;
        }

        /// <summary>
        /// nodeId is 0 whenever false is returned. At least 4 data bytes are needed once the type
        /// is SDOsc.
        /// </summary>
        public static bool IsSdoResponse(CanPacket canPacket, int index, int subindex, out int nodeId)
        {
            nodeId = 0;

            PacketType packetType = IdentifyPacketType(canPacket);
            if (packetType != PacketType.SDOsc)
                return false;

            // Data bytes for SDO: CCS, Index, Subindex, Data 1, Data 2, Data 3, Data 4
            int dataIndex = canPacket.Data[1] | ((canPacket.Data[2] & 0xFF) << 8);
            int dataSubindex = canPacket.Data[3];
            if (dataIndex != index || dataSubindex != subindex)
                return false;

            nodeId = GetNodeId(canPacket.CobId);
            return true;
        }
    }
}
