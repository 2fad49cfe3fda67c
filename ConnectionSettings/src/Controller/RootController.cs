/*
 * Holds the five controllers it is given and exposes each through a read-only property, so the
 * views can reach every controller from one object. It creates none of them itself and adds no
 * behaviour of its own.
 */
using WpfHelper;
using ConnectionSettings.Model;

namespace ConnectionSettings.Controller
{
    public class RootController : ObservableObject
    {

        private TopViewController topViewController;    

        private EthernetSettingsController ethernetSettingsController;

        /// <summary>
        /// Exposed under the property name SerialPortController rather than under its type name.
        /// </summary>
        private SerialSettingsController serialSettingsController;
        private HidSettingsController hidSettingsController;

        private FileHandlingController fileHandlingController;

        /// <summary>
        /// All five references are stored exactly as passed; no null check is made, so a null
        /// argument only shows up later as a null property.
        /// </summary>
        public RootController(FileHandlingController fileHandlingController, TopViewController topViewController, EthernetSettingsController ethernetSettingsController, SerialSettingsController serialSettingsController, HidSettingsController hidSettingsController) : base(false)
        {
            this.fileHandlingController = fileHandlingController;
            this.topViewController = topViewController;
            this.ethernetSettingsController = ethernetSettingsController;
            this.serialSettingsController = serialSettingsController;
            this.hidSettingsController = hidSettingsController;
        }

        /// <summary>
        /// Getter for the FileHandlingController
        /// </summary>
        public FileHandlingController FileHandlingController { get { return fileHandlingController; } }

        /// <summary>
        /// Getter for the inner TopViewController
        /// </summary>
        public TopViewController TopViewController { get { return this.topViewController; } }

        /// <summary>
        /// Getter for the inner EthernetSettingsController
        /// </summary>
        public EthernetSettingsController EthernetSettingsController { get { return this.ethernetSettingsController; } }

        /// <summary>
        /// Getter for the inner SerialPortController 
        /// </summary>
        public SerialSettingsController SerialPortController { get { return this.serialSettingsController; } }

        /// <summary>
        /// Getter for the inner HidSettingsController 
        /// </summary>
        public HidSettingsController HidSettingsController { get { return this.hidSettingsController; } }
    }

}
