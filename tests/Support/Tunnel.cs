using CanopenTunnel;
using CanopenTunnel.Model;
using CanopenTunnel.View;
using CanopenTunnel.ViewModel;
using System;
using System.IO;

namespace Tests.Support
{
    /// <summary>
    /// The tunnel program's object graph as TunnelStart builds it, started without settings files
    /// and licences unless keepFiles is set.
    /// </summary>
    public sealed class Tunnel : IDisposable
    {
        public Tunnel(bool keepFiles = false)
        {
            if (!keepFiles)
            {
                string programFolder = Path.GetDirectoryName(typeof(TunnelStart).Assembly.Location);
                foreach (string folder in new[] { programFolder + "\\Settings\\", Path.Combine(programFolder, "License") })
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
            this.ViewModel = TunnelStart.Build(new SettingsWindow());
        }

        public MainViewModel ViewModel { get; }

        public MainModel Model => this.ViewModel.MainController.StatisticsController.MainModel;

        public ConnectionModel Primary => this.Model.PrimaryConnModel;

        public ConnectionModel Secondary => this.Model.SecondaryConnModel;

        /// <summary>
        /// Enters the gateways' addresses in the connection settings dialog and applies them.
        /// </summary>
        public void UseGateways(string primaryIp, string secondaryIp, bool nodeRemap = true, CanopenTunnel.Model.Enum.EthernetPort secondaryPort = CanopenTunnel.Model.Enum.EthernetPort.Port7235)
        {
            var dialog = this.ViewModel.ConnectionSettingsViewModel;
            dialog.PrimaryIP = primaryIp;
            dialog.SecondaryIP = secondaryIp;
            dialog.SecondaryPort = secondaryPort;
            dialog.NodeRemap = nodeRemap;
            dialog.ApplyConnectionSettingsCommand.ExecuteAsync(null).Wait();
        }

        /// <summary>
        /// Connects and waits until both links are up.
        /// </summary>
        public void Connect()
        {
            this.ViewModel.ConnectCommand.ExecuteAsync(null).Wait();
            Wait.Until(() => this.Primary.Connected && this.Secondary.Connected, 10, "both links connected");
        }

        public void Dispose()
        {
            this.ViewModel.MainController.CommController.DisconnectBothConnections();
        }

        /// <summary>
        /// The connection settings window; the dialog's view model only hides it.
        /// </summary>
        private sealed class SettingsWindow : IConnectionSettings
        {
            public double Width { get; set; }

            public double Height { get; set; }

            public void Show()
            {
            }

            public void Hide()
            {
            }

            public bool? ShowDialog() => null;

            public bool? ShowDialogOnOwnerLocation() => null;
        }
    }
}
