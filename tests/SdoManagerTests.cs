using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using System.Linq;
using System.Net;
using Tests.Support;
using VelbeFen.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gateway's objects read and written by SdoManager against a stand-in gateway.
    /// </summary>
    public class SdoManagerTests
    {
        [Fact]
        public void WritesAreReadBackAndFailedTransfersGiveTheReason()
        {
            using var gateway = new StandIn("10.77.0.2", "--node-id 122");
            var connModel = new ConnectionModel(new CanOpen(CanTransportProtocolType.CanOverHorch), new ActiveConnSettingsSnapshot(), Connection.Primary);
            connModel.CanOpen.Connect(new CommTcpIpSettings(IPAddress.Parse("10.77.0.2"), 7235), 500);
            try
            {
                // A node id the gateway doesn't answer to must fail with a timeout, while its own
                // id 122 succeeds.
                CommResult probe = SdoManager.ProbeNodeId(connModel, 123);
                Assert.False(probe.Success);
                Assert.Contains("timeout", probe.ErrorMessage);
                Assert.True(SdoManager.ProbeNodeId(connModel, 122).Success);
                // Later reads and writes address the gateway through GatewayNodeId, so it is set
                // to the id the probe confirmed.
                connModel.GatewayNodeId = 122;

                // -1 is written as a filter value and must come back unchanged, next to ordinary
                // values.
                SdoManager.WritePdoFilters(connModel, new[] { -1, 2, 3, 4 });
                Assert.Equal(new[] { -1, 2, 3, 4 }, SdoManager.ReadPdoFilters(connModel).Select(result => result.Value));
                Assert.True(SdoManager.WriteSdoInhibitTimer(connModel, 0).Success);
                Assert.Equal(0, SdoManager.ReadSdoInhibitTimer(connModel).Value);

                // Reading the MAC for index 3 fails with the abort code in the message.
                CommResult missing = SdoManager.ReadMacAddr(connModel, 3);
                Assert.False(missing.Success);
                Assert.Contains("abort 0x06020000", missing.ErrorMessage);
                // The StandIn's printed lines must contain this exact received frame.
                Assert.Contains("RX FFFFFFFF [4] F4 01 00 00", gateway.Lines);
            }
            finally
            {
                connModel.CanOpen.Stop();
            }
        }
    }
}
