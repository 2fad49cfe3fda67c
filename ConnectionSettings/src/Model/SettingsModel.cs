/*
 * Central settings model shared by the view models. It owns the Ethernet, serial and HID
 * sub-models and keeps the chosen connection type, the CAN baud rate, the SDO timeout, and the
 * flags that decide which connection kinds and controls are shown or enabled. Setters store the
 * value and raise a change notification. The view models chain these notifications to their own
 * derived properties, such as IsEnabled, which compare ConnectionType with a single kind.
 * PortEnabled and GatewayEnabled store nothing here and pass straight through to the Ethernet
 * sub-model.
 */
namespace ConnectionSettings.Model
{
    using global::ConnectionSettings.Model.Enum;

    using WpfHelper;
    
    public class SettingsModel : ObservableObject
    {
        public SettingsModel(
            EthernetSettingsModel ethernetSettingsModel,
            SerialSettingsModel serialSettingsModel,
            HidSettingsModel hidSettingsModel)
        {
            this.ethernetSettingsModel = ethernetSettingsModel;
            this.serialSettingsModel = serialSettingsModel;
            this.hidSettingsModel = hidSettingsModel;

            // Starting state: no connection chosen, CAN at BAUD_1000, SDO timeout 30, and all
            // three connection kinds available. EnableCanBaudrate and DisplayConnectionIcons keep
            // their false defaults.
            this.connectionType = ConnectionType.None;
            this.canBaudrate = CanBaudrates.BAUD_1000;
            this.sdoTimeout = 30;

            this.ethernetEnState = true;
            this.serialEnState = true;
            this.usbHidEnState = true;

        }

        private EthernetSettingsModel ethernetSettingsModel;
        private SerialSettingsModel serialSettingsModel;
        private HidSettingsModel hidSettingsModel;
        private ConnectionType connectionType;
        private CanBaudrates canBaudrate;
        private int sdoTimeout;
        private bool usbHidEnState;
        private bool ethernetEnState;
        private bool serialEnState;
        private bool _enableCanBaudrate;
        private bool _displayConnectionIcons = false;

        public EthernetSettingsModel EthernetSettingsModel
        {
            get => ethernetSettingsModel;
            set
            {
                ethernetSettingsModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Reads and writes EthernetSettingsModel directly, so it throws NullReferenceException if
        /// that sub-model is null. It raises no notification under this name; the change is
        /// announced by the Ethernet model as its own PortEnabled.
        /// </summary>
        public bool PortEnabled
        {
            get
            {
                return this.EthernetSettingsModel.PortEnabled;
            }
            set
            {
                this.EthernetSettingsModel.PortEnabled = value;
            }
        }

        /// <summary>
        /// Same pass-through as PortEnabled. After EthernetSettingsModel is replaced, both
        /// properties read and write the new instance.
        /// </summary>
        public bool GatewayEnabled
        {
            get
            {
                return this.EthernetSettingsModel.GatewayEnabled;
            }
            set
            {
                this.EthernetSettingsModel.GatewayEnabled = value;
            }
        }

        public SerialSettingsModel SerialSettingsModel
        {
            get => serialSettingsModel;
            set
            {
                serialSettingsModel = value;
                RaisePropertyChangedEvent();
            }
        }

        public HidSettingsModel HidSettingsModel
        {
            get => hidSettingsModel;
            set
            {
                hidSettingsModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Holds a single value, so at most one of the view models' Hid, Serial or Ethernet checks
        /// is true at a time. With None, all of them are false.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get => this.connectionType;
            set
            {
                this.connectionType = value;
                RaisePropertyChangedEvent();
            }
        }

        public CanBaudrates CanBaudrate
        {
            get => this.canBaudrate;
            set
            {
                this.canBaudrate = value;
                RaisePropertyChangedEvent();
            }
        }

        public int SdoTimeout
        {
            get => this.sdoTimeout;
            set
            {
                this.sdoTimeout = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// RootViewModel chains this under the same name and exposes it there as read-only.
        /// </summary>
        public bool EnableCanBaudrate
        {
            get => _enableCanBaudrate;

            set
            {
                _enableCanBaudrate = value;
                RaisePropertyChangedEvent();
            }
        }



        public bool UsbHidEnState
        {
            get { return usbHidEnState; }
            set
            {
                this.usbHidEnState = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public bool EthernetEnState
        {
            get { return ethernetEnState; }
            set
            {
                this.ethernetEnState = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public bool SerialEnState
        {
            get { return serialEnState; }
            set
            {
                this.serialEnState = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public bool DisplayConnectionIcons 
        { 
            get => this._displayConnectionIcons; 
            set
            {
                this._displayConnectionIcons = value;
                this.RaisePropertyChangedEvent();
            }
        }


    }
}
