/*
 * Drives the connection settings library through the view models and controllers that
 * SettingsDialog resolves from one Unity container. It checks loading, saving, defaults and
 * selection rules against a settings file in a fresh temporary folder. Each test builds its own
 * SettingsDialog and often writes the INI file by hand first. It then runs a command or calls
 * FileHandlingController.loadData and reads back SettingsModel or the view models. HID devices
 * come from the STANDIN_HID_DEVICES environment variable, which several tests change; the assembly
 * turns test parallelization off, so these process-wide changes never overlap.
 */
using ConnectionSettings.Controller;
using ConnectionSettings.Model;
using ConnectionSettings.Model.Enum;
using ConnectionSettings.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using Unity;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The connection settings library (002) through its view models, as its host wires them.
    /// </summary>
    public class ConnectionSettingsDialogTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this captures the variable's value before
        /// that test changes it.
        /// </summary>
        private readonly string hidDevices = Environment.GetEnvironmentVariable("STANDIN_HID_DEVICES");

        public void Dispose()
        {
            // Runs after each test; when the variable was unset before, the captured value is null
            // and setting null removes the variable again.
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", this.hidDevices);
        }

        [Fact]
        public async Task LoadListsPortsReadsTheFileAndRestoresTheStoredHidDevice()
        {
            // Entries are separated by ';' and each holds a name and a path split by '|'; the
            // assertions below expect the paths in this order.
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", "Pad A|/dev/hid-a;Pad B|/dev/hid-b");
            var dialog = new SettingsDialog();
            // HidDevicePath names the second device rather than the first, so the last assertion
            // shows the stored value was restored instead of the search simply picking the first
            // entry.
            File.WriteAllLines(dialog.IniPath, new[] { "CfgConnectionType=Hid", "CfgSdoTimeout=77", "EthIpAddress=10.1.2.3", "HidDevicePath=/dev/hid-b" });
            // A leftover entry that no port scan would report proves that loading rebuilds the
            // list rather than appending to it.
            dialog.Root.SerialPortViewModel.SerialPorts.Add("stale");

            await dialog.Root.OnLoadCommand.ExecuteAsync(null);

            Assert.DoesNotContain("stale", dialog.Root.SerialPortViewModel.SerialPorts);
            Assert.Equal(ConnectionType.Hid, dialog.Settings.ConnectionType);
            // 77 differs from the 30 that ABadValueLeavesTheOtherKeysLoaded expects when the value
            // can't be read, so this shows the file was actually read.
            Assert.Equal(77, dialog.Root.SdoTimeout);
            Assert.Equal("10.1.2.3", dialog.Root.EthernetSettingsViewModel.IpAddress);
            Assert.Equal(new[] { "/dev/hid-a", "/dev/hid-b" }, dialog.Root.USBSettingsViewModel.AvailableDevices.Select(device => device.Path));
            Assert.Equal("/dev/hid-b", dialog.Root.USBSettingsViewModel.DevicePath);
        }

        [Fact]
        public void StoredSerialPortIsSelectedAgainOnlyWhenItIsPresent()
        {
            var dialog = new SettingsDialog();
            // The stored value is a port number, which loading matches against the COMn names in
            // the available list.
            File.WriteAllLines(dialog.IniPath, new[] { "SerialPorts=3" });
            // Calling loadData directly, unlike OnLoadCommand in the first test, leaves the port
            // lists assigned below in place between the two loads.
            var fileHandling = dialog.Container.Resolve<FileHandlingController>();

            dialog.Settings.SerialSettingsModel.SerialPorts = new List<string> { "COM1", "COM4" };
            fileHandling.loadData();
            // COM3 is not in the list, so the stored 3 is not taken and the selection stays 0.
            Assert.Equal(0, dialog.Root.SerialPortViewModel.SelectedPort);

            dialog.Settings.SerialSettingsModel.SerialPorts = new List<string> { "COM1", "COM3" };
            fileHandling.loadData();
            // Same file, but now COM3 is listed, so 3 is restored.
            Assert.Equal(3, dialog.Root.SerialPortViewModel.SelectedPort);
        }

        [Fact]
        public async Task ConnectionTypeButtonsEnableExactlyTheirGroupBox()
        {
            var dialog = new SettingsDialog();
            var top = dialog.Root.TopViewViewModel;
            // Each button's command is paired with the connection type it should select; pressing
            // them in turn also checks that each press switches off the group the previous one
            // enabled.
            var buttons = new (WpfHelper.AsyncDelegateCommand Command, ConnectionType Type)[]
            {
                (top.ethernetCommand, ConnectionType.Ethernet), (top.serialCommand, ConnectionType.Serial), (top.usbCommand, ConnectionType.Hid),
            };
            foreach (var button in buttons)
            {
                await button.Command.ExecuteAsync(null);

                Assert.Equal(button.Type, dialog.Settings.ConnectionType);
                // The expected array is true only at the button's own position, e.g. {false, true,
                // false} for serialCommand, so exactly one group box is enabled.
                Assert.Equal(new[] { button.Type == ConnectionType.Ethernet, button.Type == ConnectionType.Serial, button.Type == ConnectionType.Hid },
                    new[] { dialog.Root.EthernetSettingsViewModel.IsEnabled, dialog.Root.SerialPortViewModel.IsEnabled, dialog.Root.USBSettingsViewModel.IsEnabled });
                // The top view's three state flags must follow the same one-of-three pattern.
                Assert.Equal(new[] { button.Type == ConnectionType.Ethernet, button.Type == ConnectionType.Serial, button.Type == ConnectionType.Hid },
                    new[] { top.EthernetState, top.SerialState, top.USBState });
            }
        }

        [Fact]
        public async Task SerialDefaultsAreRestoredAndPortsListedAgain()
        {
            var dialog = new SettingsDialog();
            var serial = dialog.Root.SerialPortViewModel;
            // Every field is moved off its default first, so the assertions show DefaultCommand
            // reset each one.
            serial.BaudratesSerialport = BaudratesSerialport.baudRateTwo;
            serial.StopBits = StopBits.two;
            serial.Parity = Parity.odd;
            serial.Handshake = Handshake.xOnXOff;
            // The stale entry shows that the defaults command also rebuilds the port list.
            serial.SerialPorts.Add("stale");

            await serial.DefaultCommand.ExecuteAsync(null);

            // The enum member is checked through its DescriptionAttribute text; reflection finds
            // the field whose name is the value's ToString.
            Assert.Equal("115200", typeof(BaudratesSerialport).GetField(serial.BaudratesSerialport.ToString()).GetCustomAttributes(false).OfType<System.ComponentModel.DescriptionAttribute>().Single().Description);
            Assert.Equal((StopBits.one, Parity.none, Handshake.none), (serial.StopBits, serial.Parity, serial.Handshake));
            Assert.DoesNotContain("stale", serial.SerialPorts);
        }

        [Fact]
        public async Task HidSearchKeepsTheSelectionWhileItsDeviceIsThere()
        {
            var dialog = new SettingsDialog();
            var usb = dialog.Root.USBSettingsViewModel;
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", "Pad A|/dev/hid-a;Pad B|/dev/hid-b");
            // No device was selected before, so the search is expected to take the first one
            // found.
            await usb.SearchHIDCommand.ExecuteAsync(null);
            Assert.Equal("/dev/hid-a", usb.DevicePath);
            // Index 1 is /dev/hid-b from the list above.
            usb.SelectedDevice = usb.AvailableDevices[1];

            // Pad B is still listed, so the selection of /dev/hid-b must survive this search.
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", "Pad B|/dev/hid-b;Pad C|/dev/hid-c");
            await usb.SearchHIDCommand.ExecuteAsync(null);
            Assert.Equal("/dev/hid-b", usb.DevicePath);

            // /dev/hid-b is gone now, so the selection falls back to the first device in the new
            // list.
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", "Pad C|/dev/hid-c;Pad D|/dev/hid-d");
            await usb.SearchHIDCommand.ExecuteAsync(null);
            Assert.Equal("/dev/hid-c", usb.DevicePath);

            // Setting null removes the variable; with no devices found, DevicePath is expected to
            // become null.
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", null);
            await usb.SearchHIDCommand.ExecuteAsync(null);
            Assert.Null(usb.DevicePath);
        }

        [Fact]
        public async Task OkWritesEveryKeyThatANewLoadReadsBackAndCancelWritesNothing()
        {
            Environment.SetEnvironmentVariable("STANDIN_HID_DEVICES", "Pad A|/dev/hid-a;Pad B|/dev/hid-b");
            var dialog = new SettingsDialog();
            // Cancel sets CloseTrigger to close the dialog and must not create the settings file.
            await dialog.Root.CancelCommand.ExecuteAsync(null);
            Assert.True(dialog.Root.CloseTrigger);
            Assert.False(File.Exists(dialog.IniPath));

            // Serial is selected first, so the saved ConnectionType is Serial while the other
            // groups' values are still edited and saved.
            await dialog.Root.TopViewViewModel.serialCommand.ExecuteAsync(null);
            dialog.Root.SelectedCanBaudrate = CanBaudrates.BAUD_250;
            dialog.Root.SdoTimeout = 55;
            dialog.Root.SerialPortViewModel.SelectedPort = 4;
            dialog.Root.SerialPortViewModel.BaudratesSerialport = BaudratesSerialport.baudRateSix;
            dialog.Root.SerialPortViewModel.Handshake = Handshake.requestToSend;
            dialog.Root.SerialPortViewModel.Parity = Parity.even;
            dialog.Root.SerialPortViewModel.StopBits = StopBits.two;
            dialog.Root.EthernetSettingsViewModel.CanGatewayTypes = CanGatewayTypes.portEtherCan;
            dialog.Root.EthernetSettingsViewModel.IpAddress = "10.9.8.7";
            dialog.Root.EthernetSettingsViewModel.Port = EthernetPort.Port7236;
            // The search fills AvailableDevices from the two entries set at the start of the test.
            await dialog.Root.USBSettingsViewModel.SearchHIDCommand.ExecuteAsync(null);
            dialog.Root.USBSettingsViewModel.SelectedDevice = dialog.Root.USBSettingsViewModel.AvailableDevices[1];
            await dialog.Root.OKCommand.ExecuteAsync(null);

            // Only the key before '=' on each line is compared, which pins both the set of keys
            // and their order in the file.
            Assert.Equal(new[] { "CfgConnectionType", "CfgCanBaudrate", "CfgSdoTimeout", "SerialPorts", "SerialBaudrate", "SerialHandshake", "SerialParity",
                "SerialStopBits", "EthCanGatewayType", "EthIpAddress", "EthPort", "HidDevicePath" }, File.ReadAllLines(dialog.IniPath).Select(line => line.Split('=')[0]));
            // A second dialog with its own container reads the first one's folder, so the checks
            // below go through the file and not through shared objects.
            var reloaded = new SettingsDialog(dialog.Folder);
            // Port 4 has to be listed for loadData to restore it, as
            // StoredSerialPortIsSelectedAgainOnlyWhenItIsPresent shows.
            reloaded.Settings.SerialSettingsModel.SerialPorts = new List<string> { "COM4" };
            reloaded.Container.Resolve<FileHandlingController>().loadData();
            var settings = reloaded.Settings;
            Assert.Equal((ConnectionType.Serial, CanBaudrates.BAUD_250, 55), (settings.ConnectionType, settings.CanBaudrate, settings.SdoTimeout));
            // The model holds SelectedPort as a ushort, so the expected 4 is cast to make the
            // tuple types equal.
            Assert.Equal(((ushort)4, BaudratesSerialport.baudRateSix, Handshake.requestToSend, Parity.even, StopBits.two),
                (settings.SerialSettingsModel.SelectedPort, settings.SerialSettingsModel.BaudratesSerialport, settings.SerialSettingsModel.Handshake, settings.SerialSettingsModel.Parity, settings.SerialSettingsModel.StopBits));
            Assert.Equal((CanGatewayTypes.portEtherCan, "10.9.8.7", EthernetPort.Port7236), (settings.EthernetSettingsModel.CanGatewayTypes, settings.EthernetSettingsModel.IpAddress, settings.EthernetSettingsModel.Port));
            Assert.Equal("/dev/hid-b", settings.HidSettingsModel.DevicePath);
        }

        [Fact]
        public void ChangingTheFilePathOrNameReloadsFromThatFile()
        {
            var dialog = new SettingsDialog();
            // The two files differ only in their IP address, so each assertion tells which file
            // was read.
            string otherFolder = Path.Combine(dialog.Folder, "other");
            File.WriteAllLines(otherFolder + @"\ConnectionSettings.ini", new[] { "EthIpAddress=10.0.0.1" });
            File.WriteAllLines(otherFolder + @"\Renamed.ini", new[] { "EthIpAddress=10.0.0.2" });
            var fileHandling = dialog.Container.Resolve<FileHandlingModel>();

            // Only the folder of this path locates the file, and setting it reloads
            // ConnectionSettings.ini from the other folder without any load call.
            fileHandling.ConnectionSettingsFilePath = Path.Combine(otherFolder, "host.exe");
            Assert.Equal("10.0.0.1", dialog.Settings.EthernetSettingsModel.IpAddress);

            // Changing only the file name reloads from Renamed.ini in the same folder.
            fileHandling.ConnectionSettingsFileName = "Renamed.ini";
            Assert.Equal("10.0.0.2", dialog.Settings.EthernetSettingsModel.IpAddress);
        }

        [Fact]
        public void ABadValueLeavesTheOtherKeysLoaded()
        {
            var dialog = new SettingsDialog();
            // The middle key holds text that is not a number, placed between two valid keys.
            File.WriteAllLines(dialog.IniPath, new[] { "CfgCanBaudrate=BAUD_500", "CfgSdoTimeout=soon", "EthPort=Port7236" });

            dialog.Container.Resolve<FileHandlingController>().loadData();

            // SdoTimeout keeps 30 while the valid keys before and after it are still applied.
            Assert.Equal((CanBaudrates.BAUD_500, 30, EthernetPort.Port7236), (dialog.Settings.CanBaudrate, dialog.Settings.SdoTimeout, dialog.Settings.EthernetSettingsModel.Port));
        }

        [Fact]
        public void AMissingFileIsWrittenWithDefaultsOnlyWhenAllowed()
        {
            var dialog = new SettingsDialog();
            var fileHandling = dialog.Container.Resolve<FileHandlingController>();

            // No file exists and writing is not allowed, so loading creates nothing.
            fileHandling.loadData();
            Assert.False(File.Exists(dialog.IniPath));

            // Set on the shared FileHandlingModel; the next load then writes a file of defaults,
            // among them CfgCanBaudrate=BAUD_1000.
            dialog.Container.Resolve<FileHandlingModel>().AllowWriteForPredefindeConnection = true;
            fileHandling.loadData();
            Assert.Contains("CfgCanBaudrate=BAUD_1000", File.ReadAllLines(dialog.IniPath));
        }
    }
}
