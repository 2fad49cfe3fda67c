/*
 * Checks TunnelingManager.CheckTunnelCanPacket frame by frame: node remapping between the two
 * sides, the force-sensor exclusion, PDO throttling, and dropping SDO requests for nodes the far
 * side does not show. Forward builds an 8-byte frame and passes the opposite ConnectionModel as
 * the destination. It returns the transformed COB-ID, or null for a dropped frame.
 */
using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using System.Linq;
using VelbeFen.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The forwarding rules the tunnel rests on.
    /// </summary>
    public class TunnelingManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the manager's throttle state starts fresh
        /// in every test.
        /// </summary>
        private readonly TunnelingManager manager = new TunnelingManager();
        private readonly ConnectionModel primary = new ConnectionModel(null, new ActiveConnSettingsSnapshot(), Connection.Primary);
        private readonly ConnectionModel secondary = new ConnectionModel(null, new ActiveConnSettingsSnapshot(), Connection.Secondary);

        private int? Forward(int cobId, ConnectionModel origin, bool nodeRemap = true, bool excludeForceSensors = false, bool throttle = false, bool dropForeign = false)
        {
            var packet = new CanPacket { CobId = cobId, DataLength = 8 };
            bool forwarded = manager.CheckTunnelCanPacket(packet, origin, origin == primary ? secondary : primary, nodeRemap, excludeForceSensors, throttle, dropForeign, out int transformed);
            return forwarded ? transformed : (int?)null;
        }

        [Fact]
        public void RemapMovesSecondaryNodesOnThePrimarySideAndBack()
        {
            // From the secondary, node 1 becomes node 3 and node 0x1D becomes 0x27 on the primary
            // side; frames from the primary map back, and primary node 1, which has no
            // counterpart, is dropped. Node 10 and the NMT and SYNC frames pass unchanged, and
            // without remap nothing moves.
            Assert.Equal(0x183, Forward(0x181, secondary));
            Assert.Equal(0x5A7, Forward(0x59D, secondary));
            Assert.Equal(0x601, Forward(0x603, primary));
            Assert.Equal(0x71D, Forward(0x727, primary));
            Assert.Null(Forward(0x601, primary));
            Assert.Equal(0x18A, Forward(0x18A, primary));
            Assert.Equal(0x18A, Forward(0x18A, secondary));
            Assert.Equal(0x080, Forward(0x080, secondary));
            Assert.Equal(0x000, Forward(0x000, primary));
            Assert.Equal(0x181, Forward(0x181, secondary, nodeRemap: false));
            Assert.Equal(0x601, Forward(0x601, primary, nodeRemap: false));
        }

        [Fact]
        public void ForceSensorsStayOnTheirBusOnlyWhenExcluded()
        {
            foreach (int node in TunnelingManager.ForceSensorNodeIds)
            {
                Assert.Null(Forward(0x180 + node, secondary, excludeForceSensors: true));
                Assert.Null(Forward(0x700 + node, primary, excludeForceSensors: true));
                Assert.Equal(0x180 + node, Forward(0x180 + node, secondary, excludeForceSensors: false));
            }
        }

        [Fact]
        public void ThrottlingDropsEverySecondPdoOfEachCobId()
        {
            foreach (int cobId in new[] { 0x18A, 0x57F })
            {
                // Each COB-ID alternates on its own, starting with a forwarded frame; the SDO
                // request 0x60A is not throttled, and without the flag every PDO passes.
                Assert.Equal(new bool[] { true, false, true, false }, Enumerable.Range(0, 4).Select(i => Forward(cobId, primary, throttle: true) != null));
            }
            Assert.Equal(new bool[] { true, true }, Enumerable.Range(0, 2).Select(i => Forward(0x60A, primary, throttle: true) != null));
            Assert.Equal(new bool[] { true, true }, Enumerable.Range(0, 2).Select(i => Forward(0x18B, primary) != null));
        }

        [Fact]
        public void ForeignSdoRequestsAreDroppedOnlyWhenSet()
        {
            secondary.AddVisibleNode(1);

            // 0x603 becomes 0x601, and node 1 is visible on the secondary, so it passes; node 10
            // is not, so its request is dropped, while the SDO response 0x58A is kept.
            Assert.Equal(0x601, Forward(0x603, primary, dropForeign: true));
            Assert.Null(Forward(0x60A, primary, dropForeign: true));
            Assert.Equal(0x60A, Forward(0x60A, primary));
            Assert.Equal(0x58A, Forward(0x58A, primary, dropForeign: true));
        }
    }
}
