/*
 * Connects a connection settings window to a shared UIConnSettings snapshot and a
 * ConnectionSettingsController. Every editable property reads and writes straight through to the
 * snapshot, and AddChainedProperty links snapshot property names to this class's names so that
 * bound views, including the derived validity flags, are told when values change. The load, apply
 * and cancel commands first hide the view, then run their controller call in a background task.
 * The search and assign commands only run the controller call in the background. The gateway list
 * wraps the snapshot's AvailableGateways so that each model gets its own
 * AvailableGatewayViewModel.
 */
using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.View;
using System;
using System.Threading.Tasks;
using WpfHelper;

namespace CanopenTunnel.ViewModel
{
    /// <summary>
    /// ViewModel für Connection Settings (Connection Types)
    /// </summary>
    public class ConnectionSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Model zu Anzeigesettings
        /// </summary>
        private UIConnSettings connSettingsUISnapshot;
        /// <summary>
        /// Übergeordneter Controller
        /// </summary>
        private ConnectionSettingsController connectionSettingsConroller;
        /// <summary>
        /// Zugehörige View
        /// </summary>
        private IConnectionSettings connectionSettings;
        /// <summary>
        /// Initialisierungs-Command
        /// </summary>
        public AsyncDelegateCommand ConnectionSettingsWindowLoadedCommand { get; private set; }
        /// <summary>
        /// Übernehme-Command
        /// </summary>
        public AsyncDelegateCommand ApplyConnectionSettingsCommand { get; private set; }
        /// <summary>
        /// Abbruch-Command
        /// </summary>
        public AsyncDelegateCommand CancelConnectionSettingsCommand { get; private set; }
        /// <summary>
        /// Suche nach verfügbaren Gateways
        /// </summary>
        public AsyncDelegateCommand SearchGatewaysCommand { get; private set; }
        /// <summary>
        /// Primary-Selektion
        /// </summary>
        public AsyncDelegateCommand AssignToPrimaryCommand { get; private set; }
        /// <summary>
        /// Secondary-Selektion
        /// </summary>
        public AsyncDelegateCommand AssignToSecondaryCommand { get; private set; }
        /// <summary>
        /// Liste aller verfügbaren Gateways
        /// </summary>
        private ChainedObservableCollection<AvailableGatewayViewModel, AvailableGatewayModel> availableGatewayViewModels;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public ConnectionSettingsViewModel(UIConnSettings connSettingsUISnapshot, ConnectionSettingsController connectionSettingsConroller, IConnectionSettings connectionSettings) : base(false)
        {
            this.connSettingsUISnapshot = connSettingsUISnapshot;
            this.connectionSettingsConroller = connectionSettingsConroller;
            this.connectionSettings = connectionSettings;

            connSettingsUISnapshot.PrimaryIP = "0.0.0.0";
            connSettingsUISnapshot.PrimaryPort = EthernetPort.Port7235;
            connSettingsUISnapshot.SecondaryIP = "0.0.0.0";
            connSettingsUISnapshot.SecondaryPort = EthernetPort.Port7235;
            connSettingsUISnapshot.NodeRemap = true;

            // Each command wraps one of the private async handlers below, and each handler takes
            // the command parameter as sender without using it.
            ConnectionSettingsWindowLoadedCommand = new AsyncDelegateCommand(ConnectionSettingsWindowLoaded, false);
            ApplyConnectionSettingsCommand = new AsyncDelegateCommand(ApplyConnectionSettings, false);
            CancelConnectionSettingsCommand = new AsyncDelegateCommand(CancelConnectionSettings, false);
            SearchGatewaysCommand = new AsyncDelegateCommand(SearchGateways, false);
            AssignToPrimaryCommand = new AsyncDelegateCommand(AssignToPrimary, false);
            AssignToSecondaryCommand = new AsyncDelegateCommand(AssignToSecondary, false);

            // These links forward a change of a snapshot property under the matching property name
            // of this view model, so bindings to PrimaryIP, NodeRemap and the others refresh when
            // the snapshot changes.
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.PrimaryIP), nameof(this.PrimaryIP));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.PrimaryPort), nameof(this.PrimaryPort));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.SecondaryIP), nameof(this.SecondaryIP));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.SecondaryPort), nameof(this.SecondaryPort));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.NodeRemap), nameof(this.NodeRemap));

            // The derived flags store nothing of their own, so they are linked to the inputs they
            // depend on. IPsAreValid is linked twice because a change to either the primary or the
            // secondary IP can change its value.
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.PrimaryIP), nameof(this.IsPrimaryIPInvalid));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.SecondaryIP), nameof(this.IsSecondaryIPInvalid));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.PrimaryIP), nameof(this.IPsAreValid));
            AddChainedProperty(connSettingsUISnapshot, nameof(connSettingsUISnapshot.SecondaryIP), nameof(this.IPsAreValid));

            // The collection is built over the snapshot's AvailableGateways list, and the first
            // delegate creates one wrapper for each gateway model.
            availableGatewayViewModels = new ChainedObservableCollection<AvailableGatewayViewModel, AvailableGatewayModel>(
                connSettingsUISnapshot.AvailableGateways,
                delegate(AvailableGatewayModel availableGateway)
                {
                    return new AvailableGatewayViewModel(availableGateway);
                },
                delegate(AvailableGatewayViewModel availableGatewayViewModel)
                {
                    // The removal callback does nothing, so a wrapper that leaves the list needs
                    // no extra cleanup here.
                    return;
                });
        }

        /// <summary>
        /// Event bei Initialisierung des Fensters
        /// </summary>
        private async Task ConnectionSettingsWindowLoaded(object sender)
        {
            // Hide is called on the command's own thread before Task.Run. This keeps the view call
            // out of the background task, while loading the settings runs off the calling thread.
            connectionSettings.Hide();
            await Task.Run(() =>
            {
                connectionSettingsConroller.LoadConnectionSettings();
            });
        }

        /// <summary>
        /// Event bei übernehmen
        /// </summary>
        private async Task ApplyConnectionSettings(object sender)
        {
            connectionSettings.Hide();
            await Task.Run(() =>
            {
                // Loading again right after applying refreshes the snapshot from the controller,
                // so the bound fields show the state as it is after applying.
                connectionSettingsConroller.ApplyConnectionSettings();
                connectionSettingsConroller.LoadConnectionSettings();
            });
        }

        /// <summary>
        /// Event bei Abbruch
        /// </summary>
        private async Task CancelConnectionSettings(object sender)
        {
            // Cancel hides the view in the same way as apply, but leaves the snapshot to the
            // controller's CancelConnectionSettings and does not call LoadConnectionSettings
            // afterwards.
            connectionSettings.Hide();
            await Task.Run(() =>
            {
                connectionSettingsConroller.CancelConnectionSettings();
            });
        }

        /// <summary>
        /// Event bei Suche nach Gateways
        /// </summary>
        private async Task SearchGateways(object sender)
        {
            await Task.Run(() =>
            {
                // The search runs in the background, and any gateways it produces reach the view
                // through the snapshot's AvailableGateways list that this class wraps.
                connectionSettingsConroller.SearchGateways();
            });
        }

        /// <summary>
        /// Event bei Primary-Selektion
        /// </summary>
        private async Task AssignToPrimary(object sender)
        {
            await Task.Run(() =>
            {
                // No gateway is passed to the controller, so the choice it acts on must come from
                // state it can reach, such as the SelectedGateway stored in the snapshot.
                connectionSettingsConroller.AssignToPrimary();
            });
        }

        /// <summary>
        /// Event bei Secondary-Selektion
        /// </summary>
        private async Task AssignToSecondary(object sender)
        {
            await Task.Run(() =>
            {
                // This mirrors AssignToPrimary, but the call goes to the controller's secondary
                // assignment.
                connectionSettingsConroller.AssignToSecondary();
            });
        }

        /// <summary>
        /// Ausgewähltes Gateway
        /// </summary>
        public AvailableGatewayViewModel SelectedGateway 
        {
            // The selection is kept in the shared snapshot and not in a field of this class.
            // Because SelectedGateway is not linked with AddChainedProperty, a change made
            // directly on the snapshot is not announced under this name.
            get { return connSettingsUISnapshot.SelectedGateway; }
            set { connSettingsUISnapshot.SelectedGateway = value; }
        }

        /// <summary>
        /// Verfügbare Gateways
        /// </summary>
        public ChainedObservableCollection<AvailableGatewayViewModel, AvailableGatewayModel> AvailableGatewayViewModels
        { 
            // The same collection instance, created in the constructor, is returned for the whole
            // lifetime of this view model.
            get { return this.availableGatewayViewModels; }
        }

        /// <summary>
        /// Primäre IP Adresse
        /// </summary>
        public string PrimaryIP
        { 
            get { return connSettingsUISnapshot.PrimaryIP; } 
            set { connSettingsUISnapshot.PrimaryIP = value; }
        }

        /// <summary>
        /// Primäre IP Adresse ist ungültig? TRUE = ja
        /// </summary>
        public bool IsPrimaryIPInvalid
        {
            // The snapshot's validity is negated so the view can bind straight to an error flag.
            // For example, when IsPrimaryIPValid is false, this returns true.
            get { return !connSettingsUISnapshot.IsPrimaryIPValid; }
        }

        /// <summary>
        /// Zu verwendender Port für primäre Verbindung
        /// </summary>
        public EthernetPort PrimaryPort 
        {
            get { return connSettingsUISnapshot.PrimaryPort; }
            set { connSettingsUISnapshot.PrimaryPort = value; }
        }

        /// <summary>
        /// Sekundäre IP Adresse
        /// </summary>
        public string SecondaryIP 
        {
            get { return connSettingsUISnapshot.SecondaryIP; }
            set { connSettingsUISnapshot.SecondaryIP = value; }
        }

        /// <summary>
        /// Secondäre IP Adresse ist ungültig? TRUE = ja
        /// </summary>
        public bool IsSecondaryIPInvalid
        {
            // Like IsPrimaryIPInvalid, this is refreshed through the link that is registered on
            // SecondaryIP.
            get { return !connSettingsUISnapshot.IsSecondaryIPValid; }
        }

        /// <summary>
        /// Zu verwendender Port für sekundäre Verbindung
        /// </summary>
        public EthernetPort SecondaryPort
        {
            get { return connSettingsUISnapshot.SecondaryPort; }
            set { connSettingsUISnapshot.SecondaryPort = value; }
        }

        /// <summary>
        /// IPs sind valide? TRUE = ja
        /// </summary>
        public bool IPsAreValid
        {
            // The value is taken from the snapshot as it is, and it is re-announced whenever
            // either IP changes.
            get { return connSettingsUISnapshot.IPsAreValid; }
        }

        /// <summary>
        /// Node Remap darf actived werden?
        /// </summary>
        public bool NodeRemap
        { 
            // The constructor starts this as true, and the snapshot holds the value.
            get { return connSettingsUISnapshot.NodeRemap; }
            set { connSettingsUISnapshot.NodeRemap = value; }
        }

        /// <summary>
        /// Beschreibung des Node-Remappings
        /// </summary>
        public string DescriptionRemaping 
        {
            get 
            {
                // The text is built again on every read, joining its lines with
                // Environment.NewLine, and it lists the node ID pairs used for secondary
                // connection remapping. A change to the remap table elsewhere needs the same
                // change here by hand.
                return ""
                    + "The 'Node Remapping' feature allows to keep CANopen Node-IDs on the Pilot and Copilot devices the same." + Environment.NewLine
                    + Environment.NewLine
                    + "Secondary Connection nodes will be remapped as follows:" + Environment.NewLine
                    + " - Aileron: 1 to 3" + Environment.NewLine
                    + " - Elevator: 2 to 4" + Environment.NewLine
                    + " - Rudder: 5 to 6" + Environment.NewLine
                    + " - Collective: 7 to 8" + Environment.NewLine
                    + " - I/O: 25 to 35" + Environment.NewLine
                    + " - I/O: 26 to 36" + Environment.NewLine
                    + " - I/O: 27 to 37" + Environment.NewLine
                    + " - I/O: 28 to 38" + Environment.NewLine
                    + " - I/O: 29 to 39" + Environment.NewLine
                    + Environment.NewLine
                    + "Important: When 'Node Remapping' is activated, the Master (e.g. CLS2Sim) should only be connected to the primary connection. Unless the system has a dual Master setup.";
            }
        }

        /// <summary>
        /// Überschrift im Popup des Node-Remappings
        /// </summary>
        public string DescriptionRemapingTitle
        {
            // This fixed title goes with DescriptionRemaping in the remapping popup.
            get { return "Node Remapping"; }
        }
    }
}
