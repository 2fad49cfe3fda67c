/*
 * Root view model for the settings window. It holds the panel view models for Ethernet, serial,
 * HID and the top view, and exposes the CAN baud rate, the SDO timeout and the availability flags
 * from the shared SettingsModel. It also provides the load, OK and Cancel commands, which hand
 * work to RootController's sub-controllers on a thread-pool thread. Closing is signalled by
 * setting CloseTrigger rather than by returning a dialog result.
 */
namespace ConnectionSettings.ViewModel
{
    using System.Threading.Tasks;
    using global::ConnectionSettings.Controller;
    using global::ConnectionSettings.Model;


    using WpfHelper;

    public class RootViewModel : ObservableObject
    {
        private SettingsModel settingsModel;

        private EthernetSettingsViewModel ethernetSettingsViewModel;
        private SerialSettingsViewModel serialPortViewModel;
        private HidSettingsViewModel usbSettingsViewModel;
        private TopViewViewModel topViewViewModel;

        private RootController rootController;

        private bool closeTrigger;

        private bool usbHidEnState;
        private bool ethernetEnState;
        private bool serialEnState;

        public AsyncDelegateCommand OKCommand { get; set; }
        public AsyncDelegateCommand CancelCommand { get; set; }

        public AsyncDelegateCommand OnLoadCommand { get; set; }


        public RootViewModel(

            RootController rootController,

            SettingsModel settingsModel,
            EthernetSettingsViewModel ethernetSettingsViewModel,
            SerialSettingsViewModel serialPortViewModel,
            HidSettingsViewModel usbSettingsViewModel,
            TopViewViewModel topViewViewModel
            )
        {

            this.rootController = rootController;

            this.settingsModel = settingsModel;
            this.ethernetSettingsViewModel = ethernetSettingsViewModel;
            this.serialPortViewModel = serialPortViewModel;
            this.usbSettingsViewModel = usbSettingsViewModel;
            this.topViewViewModel = topViewViewModel;

            AddChainedProperty(settingsModel, nameof(UsbHidEnState));
            AddChainedProperty(settingsModel, nameof(EthernetEnState));
            AddChainedProperty(settingsModel, nameof(SerialEnState));


            // The model property is named CanBaudrate but the view exposes SelectedCanBaudrate, so
            // this chain maps the model name to the view name. The two chains after it keep the
            // same name on both sides.
            AddChainedProperty(settingsModel, nameof(SettingsModel.CanBaudrate), nameof(SelectedCanBaudrate));
            AddChainedProperty(settingsModel, nameof(EnableCanBaudrate), nameof(EnableCanBaudrate));
            AddChainedProperty(settingsModel, nameof(SdoTimeout), nameof(SdoTimeout));




            OKCommand = new AsyncDelegateCommand(OKClick);
            CancelCommand = new AsyncDelegateCommand(CancelClick);
            OnLoadCommand = new AsyncDelegateCommand(OnLoad);


        }


        /// <summary>
        /// On load, the serial port numbers are refreshed first, then saved settings are loaded
        /// through the file controller, then HID devices are searched. All three steps run one
        /// after another on a single pool thread, so an exception in one step skips the later steps
        /// and comes out of the awaited task.
        /// </summary>
        private async Task OnLoad(object sender)
        {

            await Task.Run(() =>
            {


                rootController.SerialPortController.UpdateSerNumbers();

                rootController.FileHandlingController.loadData();

                rootController.HidSettingsController.SearchHidDevices();
            });
        }

        /// <summary>
        /// CloseTrigger is set before the file is written, so the close notification is raised
        /// first and the write follows on the same pool thread. Because both run inside Task.Run,
        /// the notification is raised off the UI thread.
        /// </summary>
        private async Task OKClick(object sender)
        {

            await Task.Run(() =>
            {



                CloseTrigger = true;

                rootController.FileHandlingController.writeFile();


            });
        }

        /// <summary>
        /// Cancel only raises the close signal. This command writes no file, so any edits remain in
        /// the shared models but are not saved by it.
        /// </summary>
        private async Task CancelClick(object sender)
        {

            await Task.Run(() =>
            {


                CloseTrigger = true;


            });
        }

        /// <summary>
        /// Ethernet Settings View Model
        /// </summary>
        public EthernetSettingsViewModel EthernetSettingsViewModel
        {
            get => ethernetSettingsViewModel;
            set
            {
                ethernetSettingsViewModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Serial Port Settings View Model
        /// </summary>
        public SerialSettingsViewModel SerialPortViewModel
        {
            get => serialPortViewModel;
            set
            {
                serialPortViewModel = value;
                RaisePropertyChangedEvent();
            }
        }
        /// <summary>
        /// USB Settings View Model
        /// </summary>
        public HidSettingsViewModel USBSettingsViewModel
        {
            get => usbSettingsViewModel;
            set
            {
                usbSettingsViewModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Top View Settings View Model
        /// </summary>
        public TopViewViewModel TopViewViewModel
        {
            get => topViewViewModel;
            set
            {
                topViewViewModel = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// The setter only writes the model. The change notification comes from
        /// SettingsModel.CanBaudrate and is chained back here as SelectedCanBaudrate.
        /// </summary>
        public Model.Enum.CanBaudrates SelectedCanBaudrate
        {
            get => settingsModel.CanBaudrate;
            set { settingsModel.CanBaudrate = value; }
        }

        /// <summary>
        /// Works the same way as SelectedCanBaudrate. The value is passed on unchecked, so a zero
        /// or negative timeout reaches the model as given.
        /// </summary>
        public int SdoTimeout
        {
            get => settingsModel.SdoTimeout;
            set { settingsModel.SdoTimeout = value; }
        }

        /// <summary>
        /// This and the next three properties are read-only views of SettingsModel flags. They
        /// update here only through the chains set up in the constructor.
        /// </summary>
        public bool EnableCanBaudrate => settingsModel.EnableCanBaudrate;

        public bool UsbHidEnState => settingsModel.UsbHidEnState;

        public bool EthernetEnState => settingsModel.EthernetEnState;

        public bool SerialEnState => settingsModel.SerialEnState;


        /// <summary>
        /// Property zum schließen des Fensters
        /// ist hier als workaround zu sehen da view mit block auf
        /// GUI thread läuft und nicht ModalDialog gestartet werden kann
        /// deswegen muss über Binding Fenster geschlossen werden
        /// </summary>
        public bool CloseTrigger
        {
            get { return closeTrigger; }
            set
            {
                closeTrigger = value;
                RaisePropertyChangedEvent();
            }
        }


    }
}
