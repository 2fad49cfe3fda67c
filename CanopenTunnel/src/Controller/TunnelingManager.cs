using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using System.Collections.Generic;
using System.Linq;
using VelbeFen.Communication;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// Decides whether a received packet is tunnelled to the other link and with which COB-ID:
    /// node remapping, force-sensor exclusion, PDO throttling and the foreign-SDO drop.
    /// </summary>
    public class TunnelingManager
    {
        /// <summary>
        /// Node remap table: a secondary bus node (key) appears on the primary side under the
        /// mapped id (value); see ConnectionSettingsViewModel.DescriptionRemaping.
        /// </summary>
        public static readonly IReadOnlyDictionary<int, int> SecondaryToPrimaryNodeRemap = new Dictionary<int, int>
        {
            { 1, 3 }, { 2, 4 }, { 5, 6 }, { 7, 8 }, { 25, 35 }, { 26, 36 }, { 27, 37 }, { 28, 38 }, { 29, 39 },
        };

        /// <summary>
        /// Node ids of the force/torque sensors, whose frames stay on their bus when
        /// ExcludeForceSensors is set.
        /// </summary>
        public static readonly IReadOnlyCollection<int> ForceSensorNodeIds = new[] { 11, 12, 15, 17 };

        /// <summary>
        /// The packet types whose COB-ID carries the sending or addressed node's id.
        /// </summary>
        private static readonly PacketType[] NodeAddressedTypes = { PacketType.PDO, PacketType.SDOcs, PacketType.SDOsc, PacketType.EMCY, PacketType.EC };

        /// <summary>
        /// Returns whether packet, received on origin, is forwarded to destination, and the COB-ID
        /// to send it with. Broadcasts (node 0) pass unchanged.
        /// </summary>
        public bool CheckTunnelCanPacket(CanPacket packet, ConnectionModel origin, ConnectionModel destination, bool nodeRemap, bool excludeForceSensors, bool throttle, bool dropForeign, out int transformedCobId)
        {
            transformedCobId = packet.CobId;
            PacketType packetType = PacketAnalyzer.IdentifyPacketType(packet);
            int nodeId = PacketAnalyzer.GetNodeId(packet.CobId);
            if (nodeId == 0 || !NodeAddressedTypes.Contains(packetType))
            {
                return true;
            }

            if (excludeForceSensors && ForceSensorNodeIds.Contains(nodeId))
            {
                return false;
            }

            if (nodeRemap)
            {
                int functionCode = PacketAnalyzer.GetFunctionCode(packet.CobId);
                if (origin.Connection == Connection.Secondary && SecondaryToPrimaryNodeRemap.TryGetValue(nodeId, out int mappedId))
                {
                    transformedCobId = functionCode + mappedId;
                }
                else if (origin.Connection == Connection.Primary)
                {
                    // An original id would collide with the node that has it on the secondary bus.
                    if (SecondaryToPrimaryNodeRemap.ContainsKey(nodeId))
                    {
                        return false;
                    }
                    int originalId = SecondaryToPrimaryNodeRemap.FirstOrDefault(entry => entry.Value == nodeId).Key;
                    if (originalId != 0)
                    {
                        transformedCobId = functionCode + originalId;
                    }
                }
            }

            if (throttle && packetType == PacketType.PDO)
            {
                // Every second PDO of a COB-ID is dropped.
                bool drop = origin.PdoThrottleDropPdo[packet.CobId];
                origin.PdoThrottleDropPdo[packet.CobId] = !drop;
                if (drop)
                {
                    return false;
                }
            }

            return !(dropForeign && packetType == PacketType.SDOcs && !destination.VisibleNodes.Contains(PacketAnalyzer.GetNodeId(transformedCobId)));
        }
    }
}
