/*
 * Holds the settings dialog's state as change-notifying properties, backed by private fields whose
 * initialisers are the defaults. Every property follows one pattern: the getter returns its field,
 * and the setter stores the value and then raises a change notification under the property's own
 * name. There are eighteen forwarding flags, nine packet types for each of the primary and
 * secondary connections, and five general options. Location comes from ExecutingPath plus a fixed
 * folder and the file name. Nothing here reads or writes the file itself.
 */
using WpfHelper;

namespace CanopenTunnel.Model
{
    /// <summary>
    /// The application settings as edited in the settings dialog: the forwarding flag of every
    /// packet type per connection and the general options. ApplicationSettingsController loads and
    /// saves them in the same file that SettingsController reloads for the running tunnel. It
    /// starts with the defaults (the values ResetApplicationSettings sets), which a first start
    /// writes to the new file.
    /// </summary>
    public class ApplicationSettingsModel : ObservableObject
    {
        /// <summary>
        /// Primary defaults: PDO, both SDO directions and NMT are forwarded; EMCY, SRDO, NCP, EC
        /// and LSS start off, because a bool field without an initialiser is false.
        /// </summary>
        private bool primaryConnectionPDOForwarding = true;
        private bool primaryConnectionSDOCsForwarding = true;
        private bool primaryConnectionSDOScForwarding = true;
        private bool primaryConnectionNMTForwarding = true;
        private bool primaryConnectionEMCYForwarding;
        private bool primaryConnectionSRDOForwarding;
        private bool primaryConnectionNCPForwarding;
        private bool primaryConnectionECForwarding;
        private bool primaryConnectionLSSForwarding;
        /// <summary>
        /// The secondary defaults match the primary ones flag for flag, so a fresh model forwards
        /// the same packet types on both connections.
        /// </summary>
        private bool secondaryConnectionPDOForwarding = true;
        private bool secondaryConnectionSDOCsForwarding = true;
        private bool secondaryConnectionSDOScForwarding = true;
        private bool secondaryConnectionNMTForwarding = true;
        private bool secondaryConnectionEMCYForwarding;
        private bool secondaryConnectionSRDOForwarding;
        private bool secondaryConnectionNCPForwarding;
        private bool secondaryConnectionECForwarding;
        private bool secondaryConnectionLSSForwarding;
        /// <summary>
        /// Of the general options, only excludeForceSensors starts true; auto-connect, start
        /// minimised, PDO throttling and the foreign-SDO drop start false.
        /// </summary>
        private bool autoConnect;
        private bool startMinimized;
        private bool excludeForceSensors = true;
        private bool enablePdoThrottling;
        private bool dropForeignSdo;

        /// <summary>
        /// The constructor sets only the base; every default comes from the field initialisers
        /// above, so a new instance already holds the default values.
        /// </summary>
        public ApplicationSettingsModel() : base(false)
        {
        }

        /// <summary>
        /// Not set in this class. SettingsDirectory concatenates it with \Settings\ so, for
        /// example, C:\App gives C:\App\Settings\, while a null path gives just \Settings\;
        /// Path.Combine over that single element leaves the string unchanged.
        /// </summary>
        public string ExecutingPath { get; set; }

        /// <summary>
        /// Built the same way as SettingsModel.SettingsDirectory, so both find the same file.
        /// </summary>
        public string SettingsDirectory => System.IO.Path.Combine(new[] { this.ExecutingPath + "\\Settings\\" });

        /// <summary>
        /// Only a bare file name with no folder; it is settable, unlike SettingsDirectory, which is
        /// always derived from ExecutingPath.
        /// </summary>
        public string SettingsFileName { get; set; } = "ApplicationSettings.xml";

        /// <summary>
        /// The setter raises the notification on every assignment, including one that repeats the
        /// current value, so bound views refresh even when nothing changed.
        /// </summary>
        public bool PrimaryConnectionPDOForwarding
        {
            get { return primaryConnectionPDOForwarding; }
            set
            {
                primaryConnectionPDOForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionPDOForwarding));
            }
        }

        /// <summary>
        /// Client-to-server SDO, the only packet type that the DropForeignSdo option can hold back
        /// in TunnelingManager.
        /// </summary>
        public bool PrimaryConnectionSDOCsForwarding
        {
            get { return primaryConnectionSDOCsForwarding; }
            set
            {
                primaryConnectionSDOCsForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionSDOCsForwarding));
            }
        }

        public bool PrimaryConnectionSDOScForwarding
        {
            get { return primaryConnectionSDOScForwarding; }
            set
            {
                primaryConnectionSDOScForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionSDOScForwarding));
            }
        }

        public bool PrimaryConnectionNMTForwarding
        {
            get { return primaryConnectionNMTForwarding; }
            set
            {
                primaryConnectionNMTForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionNMTForwarding));
            }
        }

        /// <summary>
        /// Emergency frames start off; when they are tunnelled, their COB-ID carries a node id, so
        /// remapping and force-sensor exclusion apply to them.
        /// </summary>
        public bool PrimaryConnectionEMCYForwarding
        {
            get { return primaryConnectionEMCYForwarding; }
            set
            {
                primaryConnectionEMCYForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionEMCYForwarding));
            }
        }

        public bool PrimaryConnectionSRDOForwarding
        {
            get { return primaryConnectionSRDOForwarding; }
            set
            {
                primaryConnectionSRDOForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionSRDOForwarding));
            }
        }

        public bool PrimaryConnectionNCPForwarding
        {
            get { return primaryConnectionNCPForwarding; }
            set
            {
                primaryConnectionNCPForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionNCPForwarding));
            }
        }

        public bool PrimaryConnectionECForwarding
        {
            get { return primaryConnectionECForwarding; }
            set
            {
                primaryConnectionECForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionECForwarding));
            }
        }

        /// <summary>
        /// LSS starts off on both connections.
        /// </summary>
        public bool PrimaryConnectionLSSForwarding
        {
            get { return primaryConnectionLSSForwarding; }
            set
            {
                primaryConnectionLSSForwarding = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionLSSForwarding));
            }
        }

        /// <summary>
        /// The secondary flags are separate fields, so changing a primary flag never touches the
        /// flag of the same type here.
        /// </summary>
        public bool SecondaryConnectionPDOForwarding
        {
            get { return secondaryConnectionPDOForwarding; }
            set
            {
                secondaryConnectionPDOForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionPDOForwarding));
            }
        }

        public bool SecondaryConnectionSDOCsForwarding
        {
            get { return secondaryConnectionSDOCsForwarding; }
            set
            {
                secondaryConnectionSDOCsForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionSDOCsForwarding));
            }
        }

        public bool SecondaryConnectionSDOScForwarding
        {
            get { return secondaryConnectionSDOScForwarding; }
            set
            {
                secondaryConnectionSDOScForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionSDOScForwarding));
            }
        }

        public bool SecondaryConnectionNMTForwarding
        {
            get { return secondaryConnectionNMTForwarding; }
            set
            {
                secondaryConnectionNMTForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionNMTForwarding));
            }
        }

        public bool SecondaryConnectionEMCYForwarding
        {
            get { return secondaryConnectionEMCYForwarding; }
            set
            {
                secondaryConnectionEMCYForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionEMCYForwarding));
            }
        }

        public bool SecondaryConnectionSRDOForwarding
        {
            get { return secondaryConnectionSRDOForwarding; }
            set
            {
                secondaryConnectionSRDOForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionSRDOForwarding));
            }
        }

        public bool SecondaryConnectionNCPForwarding
        {
            get { return secondaryConnectionNCPForwarding; }
            set
            {
                secondaryConnectionNCPForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionNCPForwarding));
            }
        }

        public bool SecondaryConnectionECForwarding
        {
            get { return secondaryConnectionECForwarding; }
            set
            {
                secondaryConnectionECForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionECForwarding));
            }
        }

        public bool SecondaryConnectionLSSForwarding
        {
            get { return secondaryConnectionLSSForwarding; }
            set
            {
                secondaryConnectionLSSForwarding = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionLSSForwarding));
            }
        }

        /// <summary>
        /// Starts false.
        /// </summary>
        public bool AutoConnect
        {
            get { return autoConnect; }
            set
            {
                autoConnect = value;
                RaisePropertyChangedEvent(nameof(AutoConnect));
            }
        }

        /// <summary>
        /// Starts false.
        /// </summary>
        public bool StartMinimized
        {
            get { return startMinimized; }
            set
            {
                startMinimized = value;
                RaisePropertyChangedEvent(nameof(StartMinimized));
            }
        }

        /// <summary>
        /// When this value reaches TunnelingManager.CheckTunnelCanPacket as excludeForceSensors,
        /// node-addressed frames from nodes 11, 12, 15 and 17 are not forwarded; broadcasts with
        /// node 0 still pass.
        /// </summary>
        public bool ExcludeForceSensors
        {
            get { return excludeForceSensors; }
            set
            {
                excludeForceSensors = value;
                RaisePropertyChangedEvent(nameof(ExcludeForceSensors));
            }
        }

        /// <summary>
        /// As the throttle argument of CheckTunnelCanPacket, it drops every second PDO per COB-ID
        /// by flipping that COB-ID's entry in the origin's PdoThrottleDropPdo; for example, frames
        /// 1, 2, 3 and 4 on one COB-ID forward only 2 and 4 when the entry starts false.
        /// </summary>
        public bool EnablePdoThrottling
        {
            get { return enablePdoThrottling; }
            set
            {
                enablePdoThrottling = value;
                RaisePropertyChangedEvent(nameof(EnablePdoThrottling));
            }
        }

        /// <summary>
        /// As dropForeign, it stops client-to-server SDOs whose node id, taken after any remapping,
        /// is not in the destination's VisibleNodes; other packet types are not affected.
        /// </summary>
        public bool DropForeignSdo
        {
            get { return dropForeignSdo; }
            set
            {
                dropForeignSdo = value;
                RaisePropertyChangedEvent(nameof(DropForeignSdo));
            }
        }
    }
}
