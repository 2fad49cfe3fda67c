using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using System;
using System.Threading.Tasks;
using WpfHelper;

namespace CanopenTunnel.ViewModel
{
    /// <summary>
    /// ViewModel für die Einstellung der Applikationsparameter (Connection Types)
    /// </summary>
    public class ApplicationSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Model der Applikationseinstellungen
        /// </summary>
        private ApplicationSettingsModel applicationSettingsModel;
        /// <summary>
        /// Übergeordneter Controller
        /// </summary>
        private ApplicationSettingsController applicationSettingsController;
        /// <summary>
        /// Initialisierungs-Command
        /// </summary>
        public AsyncDelegateCommand ApplicationSettingsWindowLoadedCommand { get; private set; }
        /// <summary>
        /// Reset-Command
        /// </summary>
        public AsyncDelegateCommand ResetApplicationSettingsCommand { get; private set; }
        /// <summary>
        /// Übernehme-Command
        /// </summary>
        public AsyncDelegateCommand ApplyApplicationSettingsCommand { get; private set; }
        /// <summary>
        /// Abbruch-Command
        /// </summary>
        public AsyncDelegateCommand CancelApplicationSettingsCommand { get; private set; }


        /// <summary>
        /// Konstruktor
        /// </summary>
        public ApplicationSettingsViewModel(ApplicationSettingsModel applicationSettingsModel, ApplicationSettingsController applicationSettingsController) : base(false)
        {
            // The setters below write straight into this model, so there is no separate edit copy.
            // Edits stay in the model until Apply saves them or Cancel reloads.
            this.applicationSettingsModel = applicationSettingsModel;
            this.applicationSettingsController = applicationSettingsController;

            // The getters and setters only pass values through and raise no notification
            // themselves. Any change notification the view needs has to come from the
            // registrations in this constructor. Both names are taken with nameof, so renaming
            // either side breaks the build instead of silently breaking the pairing.
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionPDOForwarding), nameof(this.PrimaryConnectionPDOForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionSDOCsForwarding), nameof(this.PrimaryConnectionSDOCsForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionSDOScForwarding), nameof(this.PrimaryConnectionSDOScForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionNMTForwarding), nameof(this.PrimaryConnectionNMTForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionEMCYForwarding), nameof(this.PrimaryConnectionEMCYForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionSRDOForwarding), nameof(this.PrimaryConnectionSRDOForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionNCPForwarding), nameof(this.PrimaryConnectionNCPForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionECForwarding), nameof(this.PrimaryConnectionECForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.PrimaryConnectionLSSForwarding), nameof(this.PrimaryConnectionLSSForwarding));

            // Each primary flag has a secondary twin with the same suffix. The two blocks are
            // independent, so forwarding can differ per connection.
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionPDOForwarding), nameof(this.SecondaryConnectionPDOForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionSDOCsForwarding), nameof(this.SecondaryConnectionSDOCsForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionSDOScForwarding), nameof(this.SecondaryConnectionSDOScForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionNMTForwarding), nameof(this.SecondaryConnectionNMTForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionEMCYForwarding), nameof(this.SecondaryConnectionEMCYForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionSRDOForwarding), nameof(this.SecondaryConnectionSRDOForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionNCPForwarding), nameof(this.SecondaryConnectionNCPForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionECForwarding), nameof(this.SecondaryConnectionECForwarding));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.SecondaryConnectionLSSForwarding), nameof(this.SecondaryConnectionLSSForwarding));

            // These five options exist once, not per connection.
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.AutoConnect), nameof(this.AutoConnect));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.StartMinimized), nameof(this.StartMinimized));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.ExcludeForceSensors), nameof(this.ExcludeForceSensors));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.EnablePdoThrottling), nameof(this.EnablePdoThrottling));
            AddChainedProperty(applicationSettingsModel, nameof(ApplicationSettingsModel.DropForeignSdo), nameof(this.DropForeignSdo));

            // Each command wraps one private handler, and every handler ignores its sender
            // argument.
            ApplicationSettingsWindowLoadedCommand = new AsyncDelegateCommand(ApplicationSettingsWindowLoaded, false);
            ResetApplicationSettingsCommand = new AsyncDelegateCommand(ResetApplicationSettings, false);
            ApplyApplicationSettingsCommand = new AsyncDelegateCommand(ApplyApplicationSettings, false);
            CancelApplicationSettingsCommand = new AsyncDelegateCommand(CancelApplicationSettings, false);
        }

        /// <summary>
        /// Event: settings applied?
        /// </summary>
        public event EventHandler SettingsApplied;

        /// <summary>
        /// Event bei Initialisierung des Fensters
        /// </summary>
        private async Task ApplicationSettingsWindowLoaded(object sender)
        {
            // Task.Run moves the controller call onto a thread-pool thread so the window stays
            // responsive. Anything the controller changes in the model is therefore changed from
            // that thread, not from the UI thread.
            await Task.Run(() =>
            {
                applicationSettingsController.LoadApplicationSettings();
            });
        }

        /// <summary>
        /// Event bei reset der Settings (auf vorherige Einstellungen)
        /// </summary>
        private async Task ResetApplicationSettings(object sender)
        {
            // This uses the same threading as the load. The command's task completes only after
            // the controller reset returns.
            await Task.Run(() =>
            {
                applicationSettingsController.ResetApplicationSettings();
            });
        }

        /// <summary>
        /// Event bei übernehmen
        /// </summary>
        private async Task ApplyApplicationSettings(object sender)
        {
            await Task.Run(() =>
            {
                // Order matters here: save first, then reload so the model is refilled after the
                // save, then notify. If the save or the load throws, the event is not raised and
                // the exception surfaces through the awaited task.
                applicationSettingsController.SaveApplicationSettings();
                applicationSettingsController.LoadApplicationSettings();
                // The event is raised on the thread-pool thread inside Task.Run, so a handler that
                // touches UI elements has to marshal to the dispatcher itself. The ?. skips the
                // call when nobody has subscribed.
                SettingsApplied?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Event bei Abbruch
        /// </summary>
        private async Task CancelApplicationSettings(object sender)
        {
            await Task.Run(() =>
            {
                // Cancel only reloads. Because edits went straight into the model, this reload is
                // what drops them. No event is raised.
                applicationSettingsController.LoadApplicationSettings();
            });
        }

        /// <summary>
        /// Automatische Weiterleitung von PDO Telegrammen (Positionen, Geschwindigkeiten, ...)
        /// für die primäre Verbindung aktivieren? TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionPDOForwarding
        {
            // All forwarding properties follow this pattern. The value lives only in the model and
            // nothing is cached here, so a read always reflects the current model state, including
            // changes made by the controller.
            get { return applicationSettingsModel.PrimaryConnectionPDOForwarding; }
            set { applicationSettingsModel.PrimaryConnectionPDOForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SDO-Client Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionSDOCsForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionSDOCsForwarding; }
            set { applicationSettingsModel.PrimaryConnectionSDOCsForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SDO-Server Telegrammen
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionSDOScForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionSDOScForwarding; }
            set { applicationSettingsModel.PrimaryConnectionSDOScForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT-Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionNMTForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionNMTForwarding; }
            set { applicationSettingsModel.PrimaryConnectionNMTForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von EMERGENCY CONSUMER Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionEMCYForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionEMCYForwarding; }
            set { applicationSettingsModel.PrimaryConnectionEMCYForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SYNC/RPDO/TPDO (RPDO3/4) Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionSRDOForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionSRDOForwarding; }
            set { applicationSettingsModel.PrimaryConnectionSRDOForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT ERROR CONTROL PROTOCOL Telegrammen 
        /// für die primäre Verbindung?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionNCPForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionNCPForwarding; }
            set { applicationSettingsModel.PrimaryConnectionNCPForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT ERROR CONTROL Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionECForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionECForwarding; }
            set { applicationSettingsModel.PrimaryConnectionECForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT LAYER SETTING SERVICES Telegrammen 
        /// für die primäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool PrimaryConnectionLSSForwarding
        {
            get { return applicationSettingsModel.PrimaryConnectionLSSForwarding; }
            set { applicationSettingsModel.PrimaryConnectionLSSForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von PDO Telegrammen (Positionen, Geschwindigkeiten, ...)
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionPDOForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionPDOForwarding; }
            set { applicationSettingsModel.SecondaryConnectionPDOForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SDO-Client Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionSDOCsForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionSDOCsForwarding; }
            set { applicationSettingsModel.SecondaryConnectionSDOCsForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SDO-Server Telegrammen
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionSDOScForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionSDOScForwarding; }
            set { applicationSettingsModel.SecondaryConnectionSDOScForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT-Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionNMTForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionNMTForwarding; }
            set { applicationSettingsModel.SecondaryConnectionNMTForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von EMERGENCY CONSUMER Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionEMCYForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionEMCYForwarding; }
            set { applicationSettingsModel.SecondaryConnectionEMCYForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von SYNC/RPDO/TPDO (RPDO3/4) Telegrammen  
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionSRDOForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionSRDOForwarding; }
            set { applicationSettingsModel.SecondaryConnectionSRDOForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT ERROR CONTROL PROTOCOL Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionNCPForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionNCPForwarding; }
            set { applicationSettingsModel.SecondaryConnectionNCPForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT ERROR CONTROL Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionECForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionECForwarding; }
            set { applicationSettingsModel.SecondaryConnectionECForwarding = value; }
        }

        /// <summary>
        /// Automatische Weiterleitung von NMT LAYER SETTING SERVICES Telegrammen 
        /// für die sekundäre Verbindung aktivieren?  TRUE = aktivieren
        /// </summary>
        public bool SecondaryConnectionLSSForwarding
        {
            get { return applicationSettingsModel.SecondaryConnectionLSSForwarding; }
            set { applicationSettingsModel.SecondaryConnectionLSSForwarding = value; }
        }

        /// <summary>
        /// Autoconnect soll aktiviert werden? TRUE = ja
        /// </summary>
        public bool AutoConnect
        { 
            // The startup and filter options use the same pass-through scheme as the forwarding
            // flags.
            get { return applicationSettingsModel.AutoConnect; }
            set { applicationSettingsModel.AutoConnect = value; }
        }

        /// <summary>
        /// Fenster minimiert starten? TRUE = ja
        /// </summary>
        public bool StartMinimized
        {
            get { return applicationSettingsModel.StartMinimized; }
            set { applicationSettingsModel.StartMinimized = value; }
        }

        /// <summary>
        /// Force/Torque-Sensoren von der Weiterleitung ausschließen? TRUE = ja
        /// </summary>
        public bool ExcludeForceSensors
        {
            get { return applicationSettingsModel.ExcludeForceSensors; }
            set { applicationSettingsModel.ExcludeForceSensors = value; }
        }

        /// <summary>
        /// Gleiche PDO-Telegramme anhand des Absoute/Relative Switch in der Metajson-Datei bündeln? TRUE = ja
        /// </summary>
        public bool EnablePdoThrottling
        {
            get { return applicationSettingsModel.EnablePdoThrottling; }
            set { applicationSettingsModel.EnablePdoThrottling = value; }
        }

        /// <summary>
        /// Drop Foreign SDO requests? TRUE = ja
        /// </summary>
        public bool DropForeignSdo
        {
            get { return applicationSettingsModel.DropForeignSdo; }
            set { applicationSettingsModel.DropForeignSdo = value; }
        }
    }
}
