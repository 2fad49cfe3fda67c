/*
 * Runs the whole tunnel end to end. Each test starts StandIn gateways on two fixed addresses,
 * points a Tunnel at them with UseGateways and connects. It then checks the connection models, the
 * view models, the counters and how many frames of a given COB-ID each StandIn received. Effects
 * that come from the tunnel's own timers are awaited with Wait.Until, while fixed sleeps show that
 * a count has stopped growing. Tunnel and StandIn are disposed through using, so each test's
 * gateways end with that test.
 */
using CanopenTunnel.Model.Enum;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tunnel program as it runs: MainViewModel and the built graph against two stand-in
    /// gateways (inside stubs/netns.sh).
    /// </summary>
    public class TunnelTests
    {
        /// <summary>
        /// Every StandIn binds one of these two addresses, and UseGateways gives them to the
        /// tunnel's primary and secondary links in that order.
        /// </summary>
        private const string PrimaryIp = "10.77.0.2";
        private const string SecondaryIp = "10.77.0.3";

        [Fact]
        public async Task FirstStartWritesDefaultsTheNextReadsThemAndAFailedAutoConnectIsReported()
        {
            // Joined with backslashes, not Path.Combine; on Linux a backslash is an ordinary
            // file-name character, so this names a different entry than program/Settings would.
            string settingsFolder = Path.GetDirectoryName(typeof(CanopenTunnel.TunnelStart).Assembly.Location) + "\\Settings\\";
            // The first start has no settings files yet, so it must write both with their
            // defaults, which the asserts below read back.
            using (var tunnel = new Tunnel())
            {
                Assert.True(File.Exists(Path.Combine(settingsFolder, "ApplicationSettings.xml")));
                Assert.True(File.Exists(Path.Combine(settingsFolder, "ConnectionSettings.xml")));
                Assert.True(tunnel.Model.FilterModel.SecondaryConnectionForwardingByPacketType[PacketType.SDOsc]);
                Assert.True(tunnel.ViewModel.SettingsModel.ExcludeForceSensors);
                Assert.True(tunnel.ViewModel.SettingsModel.MissingLibraries);
                Assert.False(tunnel.ViewModel.SettingsModel.HelpAvailable);
                // AutoConnect is only a view-model value until the apply command runs; the second
                // start below checks that it comes back true.
                tunnel.ViewModel.ApplicationSettingsViewModel.AutoConnect = true;
                await tunnel.ViewModel.ApplicationSettingsViewModel.ApplyApplicationSettingsCommand.ExecuteAsync(null);
                tunnel.UseGateways(PrimaryIp, SecondaryIp);
            }

            // keepFiles: true makes this start read what the first one wrote; no StandIn is
            // running, so the auto-connect attempt has nothing to reach and must raise
            // AutoConnectFailed exactly once.
            using (var tunnel = new Tunnel(keepFiles: true))
            {
                int failed = 0;
                tunnel.ViewModel.MainController.AutoConnectFailed += (sender, e) => failed++;
                Assert.True(tunnel.ViewModel.SettingsModel.AutoConnect);

                await tunnel.ViewModel.AutoConnectAsync();

                Assert.Equal(1, failed);
                // The snapshot still holds the primary address set by the first start, so the
                // gateway settings survived the restart.
                Assert.Equal(PrimaryIp, tunnel.Primary.ActiveConnSettingsSnapshot.PrimaryIP);
                Assert.True(tunnel.Primary.ConnectionError);
            }
        }

        [Fact]
        public void ConnectIdentifiesBothGatewaysAndStartsTheTrial()
        {
            // Options are passed to the StandIn as a command-line style string; the primary
            // announces nodes 10 and 11, the secondary nodes 1 and 2.
            using var primaryGateway = new StandIn(PrimaryIp, "--node-id 125 --serial 1234 --mac 0A:1B:2C:3D:4E:5F --uid 0123456789ABCDEF0123 --nodes 10,11");
            using var secondaryGateway = new StandIn(SecondaryIp, "--product-code 53 --firmware 0x0102 --nodes 1,2");
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);

            tunnel.Connect();

            var primary = tunnel.ViewModel.PrimaryConnectionViewModel;
            // ProductCode 47 is expected although the primary's options set none, and the MAC
            // comes back without colons.
            Assert.Equal((125, 47, 1234, "0A1B2C3D4E5F", "0123456789ABCDEF0123"), (tunnel.Primary.GatewayNodeId, tunnel.Primary.ProductCode, tunnel.Primary.SerialNumber, tunnel.Primary.MacAddr, tunnel.Primary.LicUid));
            // Inside the namespace every address is this machine's, so the gateway's own is the host's.
            Assert.Equal(("Connected", "E2CAN LC Gateway", "1.16", "License Invalid", PrimaryIp, PrimaryIp), (primary.ConectionState, primary.GatewayName, primary.GatewayFirmware, primary.LicenseStatus, primary.HostIP, primary.IP));
            Assert.False(primary.CriticalPing);
            // The secondary's --firmware 0x0102 is shown as 1.2, high byte then low byte; its node
            // ID and license UID are not passed in its options.
            Assert.Equal((126, "E2CAN Gateway MK2", "1.2", "000000000000000003E8"), (tunnel.Secondary.GatewayNodeId, tunnel.ViewModel.SecondaryConnectionViewModel.GatewayName, tunnel.ViewModel.SecondaryConnectionViewModel.GatewayFirmware, tunnel.Secondary.LicUid));
            Assert.Equal(new[] { 10, 11 }, tunnel.Primary.VisibleNodes);
            Assert.Equal(new[] { 1, 2 }, tunnel.Secondary.VisibleNodes);
            Assert.True(tunnel.ViewModel.SettingsModel.IsInTrialVersion);
            Assert.False(tunnel.ViewModel.SettingsModel.IsTrialExpired);
            // The trial starts near a full hour; reading it once and then waiting for a smaller
            // value shows that the countdown is running, not just set.
            TimeSpan trialTime = tunnel.ViewModel.CounterModel.TrialTime;
            Assert.InRange(trialTime, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
            Wait.Until(() => tunnel.ViewModel.CounterModel.TrialTime < trialTime, 3, "the trial countdown");
        }

        [Fact]
        public async Task APortWhereNoneListensEndsThatLinkInErrorAndAGatewayWithoutSdoConnectsNothing()
        {
            // Only the primary has a listener; the secondary is sent to port 7236, where nothing
            // listens yet, so its connect is refused and the primary link goes down with it.
            using var primaryGateway = new StandIn(PrimaryIp);
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp, secondaryPort: EthernetPort.Port7236);

            await tunnel.ViewModel.ConnectCommand.ExecuteAsync(null);

            Assert.True(tunnel.Primary.Disconnected);
            Assert.True(tunnel.Secondary.ConnectionError);
            Assert.Equal("SocketErrorCode=ConnectionRefused", tunnel.Secondary.StatusMsg);

            // A listener now exists on 7236, yet the second attempt still ends with both links
            // down and no CanOpen object on the primary.
            using var silentGateway = new StandIn(SecondaryIp, "--port 7236 --node-id 100");
            await tunnel.ViewModel.ConnectCommand.ExecuteAsync(null);

            Assert.True(tunnel.Primary.Disconnected && tunnel.Secondary.Disconnected);
            Assert.Null(tunnel.Primary.CanOpen);
        }

        [Fact]
        public void AGatewayBelowItsMinimumFirmwareEndsTheSetupWithBothLinksDown()
        {
            using var primaryGateway = new StandIn(PrimaryIp, "--firmware 0x0100");
            using var secondaryGateway = new StandIn(SecondaryIp);
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            // The connect steps are called one by one, in this order, so the firmware check in
            // AfterConnectionRoutine can be tested on its own once both links are up.
            var commController = tunnel.ViewModel.MainController.CommController;
            commController.PrepareConnection();
            commController.UpdateIpData();
            Assert.True(commController.ConnectPrimary() && commController.ConnectSecondary());

            // The primary's --firmware 0x0100 is below the minimum the routine accepts, so it
            // returns false, marks the primary in error and disconnects the secondary.
            Assert.False(commController.AfterConnectionRoutine());

            Assert.Equal("Invalid Firmware Version", tunnel.Primary.StatusMsg);
            Assert.True(tunnel.Primary.ConnectionError && tunnel.Secondary.Disconnected);
        }

        [Fact]
        public async Task TunnelForwardsRemappedPdosCountsThemAndStopsATypeSwitchedOff()
        {
            // Primary node 10 and secondary nodes 1 and 7 send TPDOs; the secondary's reach the
            // primary under the remapped COB-IDs 0x183 and 0x188, while 0x18A reaches the
            // secondary unchanged.
            using var primaryGateway = new StandIn(PrimaryIp, "--nodes 10");
            using var secondaryGateway = new StandIn(SecondaryIp, "--nodes 1,7");
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            // Records which CounterModel properties raised PropertyChanged; a concurrent
            // dictionary, since the handler may run on threads other than the test's.
            var raised = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
            tunnel.ViewModel.CounterModel.PropertyChanged += (sender, e) => raised[e.PropertyName] = true;
            tunnel.Connect();

            Wait.Until(() => primaryGateway.Received("183") > 3 && primaryGateway.Received("188") > 3 && secondaryGateway.Received("18A") > 3, 5, "remapped TPDOs");
            // 0x181 never reaching the primary shows that secondary node 1 is forwarded only in
            // its remapped form.
            Assert.Equal(0, primaryGateway.Received("181"));
            Wait.Until(() => tunnel.Primary.TrafficPerSecondPDO > 0 && tunnel.Secondary.TrafficPerSecondPDO > 0, 3, "traffic per second");
            Assert.True(tunnel.ViewModel.CounterModel.PDORxSecondaryCounter > 3 && tunnel.ViewModel.CounterModel.PDOTxPrimaryCounter > 3);
            Assert.True(raised.ContainsKey("TotalRxCounter") && raised.ContainsKey("TotalTxCounter"));

            // Switching off secondary PDO forwarding must stop PDOs towards the secondary only;
            // the 200 ms sleep lets the applied setting and frames already in flight settle before
            // the counts are taken.
            tunnel.ViewModel.ApplicationSettingsViewModel.SecondaryConnectionPDOForwarding = false;
            await tunnel.ViewModel.ApplicationSettingsViewModel.ApplyApplicationSettingsCommand.ExecuteAsync(null);
            Thread.Sleep(200);
            int toSecondary = secondaryGateway.Received("18A");
            int toPrimary = primaryGateway.Received("183");
            // Over the next 500 ms the count at the secondary must stay put while the primary's
            // keeps growing.
            Thread.Sleep(500);

            Assert.Equal(toSecondary, secondaryGateway.Received("18A"));
            Assert.True(primaryGateway.Received("183") > toPrimary);
        }

        [Fact]
        public async Task PingReportsDelayAndCanStatusBusOffWarnsAndBusLoadSwitchesThrottlingOnUntilDisconnect()
        {
            // A bus load of 40 with product code 53 must turn PDO throttling on for the primary;
            // the secondary's CAN status 0x80 must read as Bus OFF.
            using var primaryGateway = new StandIn(PrimaryIp, "--product-code 53 --bus-load 40");
            using var secondaryGateway = new StandIn(SecondaryIp, "--can-status 0x80");
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            tunnel.Connect();

            Wait.Until(() => tunnel.ViewModel.SecondaryConnectionViewModel.Warning, 3, "the bus-off warning");
            Assert.Equal("Bus OFF", tunnel.Secondary.CanStatusMsg);
            Wait.Until(() => tunnel.Primary.BusLoad == 40 && tunnel.Primary.PdoThrottleActive && tunnel.Primary.CanStatusMsg == "OK", 4, "the bus load and CAN status");
            Assert.False(tunnel.Secondary.PdoThrottleActive);
            // The average delay takes the longest to appear, hence the 13-second wait.
            Wait.Until(() => tunnel.Primary.PingAvg > 0 && tunnel.Secondary.PingAvg > 0, 13, "the average delay");
            Assert.StartsWith("Delay: ", tunnel.ViewModel.PrimaryConnectionViewModel.PingAvg);
            Assert.True(tunnel.Primary.Connected);

            // Disconnecting must also clear the throttle flag, not only close the links.
            await tunnel.ViewModel.DisconnectCommand.ExecuteAsync(null);
            Assert.False(tunnel.Primary.PdoThrottleActive);
        }

        [Fact]
        public void ACriticalBusLoadTakesTheTunnelDown()
        {
            // A bus load of 90 on this product code counts as critical and ends the tunnel; up to
            // 15 seconds are allowed for the overload to be detected.
            using var primaryGateway = new StandIn(PrimaryIp, "--product-code 59 --bus-load 90");
            using var secondaryGateway = new StandIn(SecondaryIp);
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            tunnel.Connect();

            Wait.Until(() => tunnel.Primary.ConnectionError, 15, "the overload");
            Assert.Equal("CAN Bus Overload", tunnel.Primary.StatusMsg);
            Assert.True(tunnel.Secondary.Disconnected);
        }

        [Fact]
        public void AStoppedGatewayIsAConnectionLostAndBothLinksGoDown()
        {
            using var primaryGateway = new StandIn(PrimaryIp);
            // Not in a using statement, so the test can dispose this gateway while the tunnel is
            // still connected.
            var secondaryGateway = new StandIn(SecondaryIp);
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            tunnel.Connect();

            // Stopping the secondary's StandIn must show as Connection Lost on that link and take
            // the primary down too.
            secondaryGateway.Dispose();

            Wait.Until(() => tunnel.Secondary.ConnectionError, 5, "the lost connection");
            Assert.Equal("Connection Lost", tunnel.Secondary.StatusMsg);
            Assert.True(tunnel.Primary.Disconnected);
        }

        [Fact]
        public void WhenTheTrialExpiresTrafficStopsAndBothLinksDisconnect()
        {
            using var primaryGateway = new StandIn(PrimaryIp, "--nodes 10");
            using var secondaryGateway = new StandIn(SecondaryIp);
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            tunnel.Connect();

            tunnel.ViewModel.CounterModel.TrialTime = TimeSpan.FromSeconds(1);

            Wait.Until(() => tunnel.ViewModel.SettingsModel.IsTrialExpired, 4, "the trial's end");
            Wait.Until(() => tunnel.Primary.Disconnected && tunnel.Secondary.Disconnected, 2, "both links down");
            // After both links are down, the count at the secondary must not grow over 300 ms, and
            // the trial time must end at zero rather than below it.
            int forwarded = secondaryGateway.Received("18A");
            Thread.Sleep(300);
            Assert.Equal(forwarded, secondaryGateway.Received("18A"));
            Assert.Equal(TimeSpan.Zero, tunnel.ViewModel.CounterModel.TrialTime);
        }

        [Fact]
        public async Task ResetRequestImportAndDisconnectRunThroughTheMainCommands()
        {
            using var primaryGateway = new StandIn(PrimaryIp, "--nodes 10 --product-code 53 --bus-load 20");
            using var secondaryGateway = new StandIn(SecondaryIp, "--mac 66:77:88:99:AA:BB");
            using var tunnel = new Tunnel();
            tunnel.UseGateways(PrimaryIp, SecondaryIp);
            tunnel.Connect();
            var counters = tunnel.ViewModel.CounterModel;
            // Waits until there is something to reset: received PDOs, a maximum ping, and a
            // maximum bus load equal to the configured 20.
            Wait.Until(() => counters.PDORxPrimaryCounter > 20 && tunnel.Primary.PingMax > 0 && tunnel.Primary.MaxBusLoad == 20, 4, "traffic, ping and bus load");

            int received = counters.PDORxPrimaryCounter;
            await tunnel.ViewModel.ResetStatisticsCommand.ExecuteAsync(null);
            // Traffic keeps flowing after the reset, so the counter is checked to have dropped
            // below its earlier value rather than to be zero.
            Assert.True(counters.PDORxPrimaryCounter < received);
            Assert.Equal((0L, (ushort)0), (tunnel.Primary.PingMax, tunnel.Primary.MaxBusLoad));

            await tunnel.ViewModel.RequestLcLicenseCommand.ExecuteAsync(null);
            // The request file is named after the secondary's MAC without colons and must be the
            // only file in RequestDirectory.
            Assert.Equal(new[] { "LcLicenseRequest_66778899AABB.xml" }, Directory.GetFiles(CanopenTunnel.Controller.LicenseManager.RequestDirectory).Select(Path.GetFileName));
            await tunnel.ViewModel.ImportLcLicenseCommand.ExecuteAsync(null);
            Assert.True(Directory.Exists(CanopenTunnel.Controller.LicenseManager.ImportDirectory));

            await tunnel.ViewModel.DisconnectCommand.ExecuteAsync(null);
            Assert.True(tunnel.Primary.Disconnected && tunnel.Secondary.Disconnected);
            Assert.Null(tunnel.Secondary.CanOpen);
        }

        [Fact]
        public async Task HelpOpensTheUserGuideWhenItIsPresent()
        {
            string program = Path.GetDirectoryName(typeof(CanopenTunnel.TunnelStart).Assembly.Location);
            // The guide is copied to the backslash-joined path, which on Linux is a separate entry
            // from program/Doc, because that exact string must be what the opener is handed.
            string guide = Path.Combine(program + "\\Doc\\", "CANopenTunnel_UserGuide.pdf");
            Directory.CreateDirectory(program + "\\Doc\\");
            File.Copy(Path.Combine(program, "Doc", "CANopenTunnel_UserGuide.pdf"), guide, true);
            // The desktop's opener is replaced by a script that notes what it was asked to open.
            string bin = Directory.CreateTempSubdirectory().FullName;
            // Placed first on PATH, this script is found before any real xdg-open and writes the
            // argument it received to a file the test can read.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {bin}/opened\n");
            File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using var tunnel = new Tunnel();
                Assert.True(tunnel.ViewModel.SettingsModel.HelpAvailable);

                await tunnel.ViewModel.OpenHelpCommand.ExecuteAsync(null);

                Wait.Until(() => File.Exists(Path.Combine(bin, "opened")), 5, "the opener");
                Assert.Equal(guide, File.ReadAllText(Path.Combine(bin, "opened")).Trim());
            }
            finally
            {
                // Restores PATH and deletes the copied guide so that later tests see HelpAvailable
                // false again, as the first test asserts.
                Environment.SetEnvironmentVariable("PATH", path);
                File.Delete(guide);
            }
        }
    }
}
