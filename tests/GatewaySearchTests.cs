/*
 * Runs the Ethernet gateway search of the connection settings library against StandIn gateway
 * processes on the two addresses of the test network. The search window is SettingsDialog's
 * IWindow, whose ShowDialog runs the callback given here. This means the user's selection and OK
 * happen synchronously inside SearchGatewayCommand.
 */
using Unity;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Ethernet "Search gateway" dialog of the connection settings library against stand-in
    /// gateways (inside stubs/netns.sh).
    /// </summary>
    public class GatewaySearchTests
    {
        [Fact]
        public async Task SearchListsEachAnsweringGatewayOnceAndOkTakesTheSelectedAddress()
        {
            // Each process answers discovery with the MAC and gateway type given in its options.
            using var first = new StandIn("10.77.0.2", "--mac 00:11:22:33:44:55 --type GW-A");
            using var second = new StandIn("10.77.0.3", "--mac 66:77:88:99:aa:bb --type GW-B");
            int shown = 0;
            var dialog = new SettingsDialog(onSearchWindowShown: search =>
            {
                shown++;
                // Selects by address, so the test does not depend on the order in which answers
                // arrive; the listing assertion sorts for the same reason.
                search.SelectedIndex = search.FoundGateways.ToList().FindIndex(entry => entry.IPAddress.ToString() == "10.77.0.3");
                // The callback is a plain Action, so the command is waited on synchronously.
                search.OKCommand.ExecuteAsync(null).Wait();
            });
            // The container keeps one GatewaySearchViewModel, so this is the same instance the
            // window callback receives.
            var search = dialog.Container.Resolve<ConnectionSettings.ViewModel.GatewaySearchViewModel>();

            await dialog.Root.EthernetSettingsViewModel.SearchGatewayCommand.ExecuteAsync(null);

            Assert.Equal(1, shown);
            Assert.Equal(new[] { "10.77.0.2 GW-A 00:11:22:33:44:55", "10.77.0.3 GW-B 66:77:88:99:aa:bb" },
                search.FoundGateways.Select(entry => $"{entry.IPAddress} {entry.GatewayType} {entry.MACAddress}").OrderBy(text => text));
            Assert.True(search.IsGatewaySelected);
            Assert.Equal("10.77.0.3", dialog.Root.EthernetSettingsViewModel.IpAddress);
            Assert.True(search.CloseTrigger);

            // After the second process is killed, only one gateway answers the refresh, and the
            // list is expected to be rebuilt rather than kept.
            second.Dispose();
            await search.RefreshGatewaysCommand.ExecuteAsync(null);
            Assert.Equal(new[] { "10.77.0.2" }, search.FoundGateways.Select(entry => entry.IPAddress.ToString()));
        }

        [Fact]
        public async Task SearchWithNoGatewayAnsweringListsNothing()
        {
            var dialog = new SettingsDialog();
            var search = dialog.Container.Resolve<ConnectionSettings.ViewModel.GatewaySearchViewModel>();

            // No StandIn is running in this test, so the refresh gets no answers.
            await search.RefreshGatewaysCommand.ExecuteAsync(null);

            Assert.Empty(search.FoundGateways);
        }
    }
}
