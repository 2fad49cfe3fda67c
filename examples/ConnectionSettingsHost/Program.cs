// Example host of the ConnectionSettings library: shows the connection settings dialog and prints
// the chosen connection. Runs on Windows, compiles anywhere.
using System;
using System.Windows;

using Unity;

using ConnectionSettings.Model;
using ConnectionSettings.Model.Enum;

namespace ConnectionSettingsHost
{
    /// <summary>
    /// Entry point of the example host.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Registers the library types, shows the dialog modally and prints the chosen connection.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application application = new Application();
            UnityContainer container = new UnityContainer();
            ConnectionSettings.ConnectionSettings.RegisterUnityTypes(container);

            // FileHandlingModel is a registered singleton, so the library sees this value too.
            container.Resolve<FileHandlingModel>().AllowWriteForPredefindeConnection = true;

            ConnectionSettings.ConnectionSettings settings = new ConnectionSettings.ConnectionSettings(container);
            settings.Window.ShowDialog();

            SettingsModel model = settings.SettingsModel;
            Console.WriteLine("Connection type: " + model.ConnectionType);
            switch (model.ConnectionType)
            {
                case ConnectionType.Ethernet:
                    Console.WriteLine("Address: " + model.EthernetSettingsModel.IpAddress + ":" + (ushort)model.EthernetSettingsModel.Port);
                    break;
                case ConnectionType.Serial:
                    Console.WriteLine("Address: " + model.SerialSettingsModel.SelectedPort);
                    break;
                case ConnectionType.Hid:
                    Console.WriteLine("Address: " + model.HidSettingsModel.DevicePath);
                    break;
                default:
                    Console.WriteLine("Address: (none)");
                    break;
            }

            application.Shutdown();
        }
    }
}
