/*
 * Connects the main window's buttons to the controllers and runs the connect workflow. Each
 * command hands its controller call to Task.Run, so the work runs on the thread pool and not the
 * UI thread. ConnectTunnel prepares the connection, refreshes the IP data, connects the primary
 * link, then the secondary link, then runs the after-connection routine, and stops at the first
 * step that returns false. If any step fails, it disconnects the links that are not in error.
 * AutoConnectAsync uses the same workflow at startup and raises AutoConnectFailed when it fails.
 * SettingsModel and CounterModel are read live from the main model owned by the statistics
 * controller.
 */
using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WpfHelper;

namespace CanopenTunnel.ViewModel
{
    /// <summary>
    /// View model of the main window: the connect workflow and the other commands the controllers
    /// offer, the two links, the nine protocols and the settings dialogs.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// The main model shared with the statistics controller; the settings, the counters and
        /// both connection models used in ConnectTunnel come from it.
        /// </summary>
        private MainModel mainModel;

        public MainViewModel(MainController mainController,
                             ConnectionViewModel primaryConnectionViewModel,
                             ConnectionViewModel secondaryConnectionViewModel,
                             IEnumerable<ProtocolViewModel> protocolViewModels,
                             ConnectionSettingsViewModel connectionSettingsViewModel,
                             ApplicationSettingsViewModel applicationSettingsViewModel) : base(false)
        {
            this.MainController = mainController;
            this.mainModel = mainController.StatisticsController.MainModel;
            this.PrimaryConnectionViewModel = primaryConnectionViewModel;
            this.SecondaryConnectionViewModel = secondaryConnectionViewModel;
            // ToList builds the list once, so later reads do not enumerate the passed sequence
            // again.
            this.ProtocolViewModels = protocolViewModels.ToList();
            this.ConnectionSettingsViewModel = connectionSettingsViewModel;
            this.ApplicationSettingsViewModel = applicationSettingsViewModel;

            // The bool that ConnectTunnel returns is dropped here, so a failed manual connect
            // shows only through the connection models; only AutoConnectAsync acts on the result.
            ConnectCommand = new AsyncDelegateCommand(sender => Task.Run(() => ConnectTunnel()), false);
            DisconnectCommand = new AsyncDelegateCommand(sender => Task.Run(() => mainController.CommController.DisconnectBothConnections()), false);
            ResetStatisticsCommand = new AsyncDelegateCommand(sender => Task.Run(() => mainController.ResetStatistics()), false);
            RequestLcLicenseCommand = new AsyncDelegateCommand(sender => Task.Run(() => mainController.RequestLcLicense()), false);
            ImportLcLicenseCommand = new AsyncDelegateCommand(sender => Task.Run(() => mainController.ImportLcLicense()), false);
            OpenHelpCommand = new AsyncDelegateCommand(sender => Task.Run(() => mainController.SettingsController.OpenHelp()), false);
        }

        public MainController MainController { get; }

        public ConnectionViewModel PrimaryConnectionViewModel { get; }

        public ConnectionViewModel SecondaryConnectionViewModel { get; }

        public List<ProtocolViewModel> ProtocolViewModels { get; }

        public ConnectionSettingsViewModel ConnectionSettingsViewModel { get; }

        public ApplicationSettingsViewModel ApplicationSettingsViewModel { get; }

        /// <summary>
        /// Trial state and texts, help availability and the library error.
        /// </summary>
        public SettingsModel SettingsModel => mainModel.SettingsModel;

        /// <summary>
        /// Counters and the remaining trial time.
        /// </summary>
        public CounterModel CounterModel => mainModel.CounterModel;

        public AsyncDelegateCommand ConnectCommand { get; private set; }

        public AsyncDelegateCommand DisconnectCommand { get; private set; }

        public AsyncDelegateCommand ResetStatisticsCommand { get; private set; }

        public AsyncDelegateCommand RequestLcLicenseCommand { get; private set; }

        public AsyncDelegateCommand ImportLcLicenseCommand { get; private set; }

        public AsyncDelegateCommand OpenHelpCommand { get; private set; }

        /// <summary>
        /// Connects the tunnel when AutoConnect is set; raises MainController.AutoConnectFailed
        /// when that fails.
        /// </summary>
        public async Task AutoConnectAsync()
        {
            // The && short-circuits: with AutoConnect off, nothing connects and no event is
            // raised. With AutoConnect on, the event is raised only when ConnectTunnel returns
            // false.
            if (SettingsModel.AutoConnect && !await Task.Run(() => ConnectTunnel()))
            {
                MainController.RaiseAutoConnectFailed();
            }
        }

        /// <summary>
        /// Connects both links, identifies the gateways and starts the tunnel. When any step fails
        /// the links are disconnected; a link in Error keeps its status and message.
        /// </summary>
        private bool ConnectTunnel()
        {
            CommunicationController commController = MainController.CommController;
            bool connected = false;
            try
            {
                // Preparation and the IP refresh come before any connect attempt, so both links
                // connect with the current data.
                commController.PrepareConnection();
                commController.UpdateIpData();
                // The chain stops at the first false. For example, if ConnectPrimary returns
                // false, ConnectSecondary and AfterConnectionRoutine are never called and
                // connected stays false.
                connected = commController.ConnectPrimary() && commController.ConnectSecondary() && commController.AfterConnectionRoutine();
            }
            catch (Exception e)
            {
                // An exception from any step is logged and leaves connected false, so the cleanup
                // below still runs.
                Log.Error(LogManager.BuildLogMessage("MainViewModel.ConnectTunnel", e));
            }

            if (!connected)
            {
                foreach (ConnectionModel connModel in new[] { mainModel.PrimaryConnModel, mainModel.SecondaryConnModel })
                {
                    // A link with ConnectionError set is skipped, so its Error status and message
                    // stay visible. Every other link is disconnected, including one the chain
                    // never reached.
                    if (!connModel.ConnectionError)
                    {
                        commController.DisconnectSingleConnection(connModel);
                    }
                }
            }
            return connected;
        }
    }
}
