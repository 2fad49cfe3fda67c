/*
 * Tests the tunnel's application and connection settings dialogs through their view models, on a
 * Tunnel built fresh for each test. Apply passes settings on to the tunnel's models, Cancel
 * restores the last applied values and Reset sets defaults. Connection settings are written to a
 * file that a later Tunnel created with keepFiles reads back. The search test runs two StandIn
 * gateways and assigns them to the primary and secondary connections.
 */
using CanopenTunnel.Model.Enum;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tunnel's application and connection settings dialogs through their view models.
    /// </summary>
    public class TunnelSettingsTests
    {
        [Fact]
        public async Task ApplicationSettingsApplyReachesTheTunnelCancelDropsEditsResetSetsDefaults()
        {
            using var tunnel = new Tunnel();
            var dialog = tunnel.ViewModel.ApplicationSettingsViewModel;
            await dialog.ApplicationSettingsWindowLoadedCommand.ExecuteAsync(null);
            // With defaults, SDOsc packets are forwarded on the secondary connection.
            Assert.True(tunnel.Model.FilterModel.SecondaryConnectionForwardingByPacketType[PacketType.SDOsc]);

            dialog.SecondaryConnectionPDOForwarding = false;
            dialog.PrimaryConnectionEMCYForwarding = true;
            dialog.DropForeignSdo = true;
            await dialog.ApplyApplicationSettingsCommand.ExecuteAsync(null);

            Assert.False(tunnel.Model.FilterModel.SecondaryConnectionForwardingByPacketType[PacketType.PDO]);
            Assert.True(tunnel.Model.FilterModel.PrimaryConnectionForwardingByPacketType[PacketType.EMCY]);
            // PDO forwarding on the primary connection stays on, so the secondary change did not
            // affect it.
            Assert.True(tunnel.Model.FilterModel.PrimaryConnectionForwardingByPacketType[PacketType.PDO]);
            Assert.True(tunnel.ViewModel.SettingsModel.DropForeignSdo);
            // The protocol entry shown for PDO follows the applied filter too.
            Assert.False(tunnel.ViewModel.ProtocolViewModels.Single(protocol => protocol.ProtocolName == "PDO").IsSecondaryConnectionProtocolActive);

            dialog.AutoConnect = true;
            await dialog.CancelApplicationSettingsCommand.ExecuteAsync(null);
            // AutoConnect was changed without Apply, so Cancel drops it, while the applied PDO
            // change stays.
            Assert.False(dialog.AutoConnect);
            Assert.False(dialog.SecondaryConnectionPDOForwarding);

            await dialog.ResetApplicationSettingsCommand.ExecuteAsync(null);
            // The expected values follow the list below: four secondary forwarding flags on, then
            // five options off.
            Assert.Equal(new[] { true, true, true, true, false, false, false, false, false },
                new[] { dialog.SecondaryConnectionPDOForwarding, dialog.SecondaryConnectionSDOCsForwarding, dialog.SecondaryConnectionSDOScForwarding, dialog.SecondaryConnectionNMTForwarding,
                    dialog.PrimaryConnectionEMCYForwarding, dialog.DropForeignSdo, dialog.AutoConnect, dialog.StartMinimized, dialog.EnablePdoThrottling });
            // ExcludeForceSensors is the one option here whose default is true.
            Assert.True(dialog.ExcludeForceSensors);
        }

        [Fact]
        public async Task ConnectionSettingsApplyIsReloadedAndAnInvalidAddressInTheFileIsNotTaken()
        {
            using (var tunnel = new Tunnel())
            {
                // The first Tunnel removes old files and applies these values; disposing it ends
                // it before the second Tunnel, built with keepFiles, reads them back.
                tunnel.UseGateways("10.77.0.2", "10.77.0.3", nodeRemap: false, secondaryPort: EthernetPort.Port7236);
            }
            using (var tunnel = new Tunnel(keepFiles: true))
            {
                var dialog = tunnel.ViewModel.ConnectionSettingsViewModel;
                await dialog.ConnectionSettingsWindowLoadedCommand.ExecuteAsync(null);
                Assert.Equal(("10.77.0.2", "10.77.0.3", EthernetPort.Port7236, false), (dialog.PrimaryIP, dialog.SecondaryIP, dialog.SecondaryPort, dialog.NodeRemap));

                // Built the same way as Tunnel's Settings folder, so it is the file the dialog
                // loads.
                string file = Path.Combine(Path.GetDirectoryName(typeof(CanopenTunnel.TunnelStart).Assembly.Location) + "\\Settings\\", "ConnectionSettings.xml");
                // Edits the file directly: the primary address loses its last part and the port
                // becomes 7235.
                File.WriteAllText(file, File.ReadAllText(file).Replace("10.77.0.2", "10.77.0").Replace("7236", "7235"));
                dialog.SecondaryIP = "1.2.3.4";
                await dialog.ConnectionSettingsWindowLoadedCommand.ExecuteAsync(null);
                Assert.Equal(("10.77.0.2", "10.77.0.3", EthernetPort.Port7235), (dialog.PrimaryIP, dialog.SecondaryIP, dialog.SecondaryPort));

                dialog.PrimaryIP = "10.1.1.1";
                await dialog.CancelConnectionSettingsCommand.ExecuteAsync(null);
                // Cancel returns PrimaryIP to the last loaded value.
                Assert.Equal("10.77.0.2", dialog.PrimaryIP);
            }
        }

        [Fact]
        public async Task SearchListsTheGatewaysAndAssignTakesTheSelectedOne()
        {
            using var first = new StandIn("10.77.0.2");
            using var second = new StandIn("10.77.0.3", "--mac 66:77:88:99:aa:bb");
            using var tunnel = new Tunnel();
            var dialog = tunnel.ViewModel.ConnectionSettingsViewModel;
            // Set before the search so the gateway with this address is marked as used for
            // primary.
            dialog.PrimaryIP = "10.77.0.3";

            await dialog.SearchGatewaysCommand.ExecuteAsync(null);
            // The list is filled after the command returns, so the test polls for two entries.
            Wait.Until(() => dialog.AvailableGatewayViewModels.Count == 2, 5, "the list of found gateways");

            // The first process has no --mac option and is expected to report 00:11:22:33:44:55.
            Assert.Equal(new[] { "10.77.0.2 00:11:22:33:44:55 False", "10.77.0.3 66:77:88:99:aa:bb True" },
                dialog.AvailableGatewayViewModels.Select(gateway => $"{gateway.IPAddress} {gateway.MACAddress} {gateway.IsUsedAsPrimary}").OrderBy(text => text));
            var gateway2 = dialog.AvailableGatewayViewModels.Single(gateway => gateway.IPAddress == "10.77.0.2");
            var gateway3 = dialog.AvailableGatewayViewModels.Single(gateway => gateway.IPAddress == "10.77.0.3");

            // Each Assign command acts on SelectedGateway, so the selection changes between the
            // two commands.
            dialog.SelectedGateway = gateway2;
            await dialog.AssignToPrimaryCommand.ExecuteAsync(null);
            dialog.SelectedGateway = gateway3;
            await dialog.AssignToSecondaryCommand.ExecuteAsync(null);

            Assert.Equal(("10.77.0.2", "10.77.0.3"), (dialog.PrimaryIP, dialog.SecondaryIP));
            Assert.Equal((true, false, false, true), (gateway2.IsUsedAsPrimary, gateway2.IsUsedAsSecondary, gateway3.IsUsedAsPrimary, gateway3.IsUsedAsSecondary));
        }
    }
}
