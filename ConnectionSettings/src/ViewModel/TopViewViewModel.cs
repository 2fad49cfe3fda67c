/*
 * View model for the top selector bar. Three commands each pass a fixed kind string to
 * TopViewController to switch which group boxes are enabled. Read-only flags report which
 * connection kinds are available, which one is chosen and whether icons are shown. All these
 * values come from the shared SettingsModel and refresh here through chained notifications.
 */
namespace ConnectionSettings.ViewModel
{
    using System.Threading.Tasks;
    using global::ConnectionSettings.Controller;
    using global::ConnectionSettings.Model;
    using global::ConnectionSettings.Model.Enum;
    using WpfHelper;

    public class TopViewViewModel : ObservableObject
    {
        private SettingsModel settingsModel;

        private TopViewController selectionController;


        public AsyncDelegateCommand ethernetCommand { get; set; }
        public AsyncDelegateCommand serialCommand { get; set; }
        public AsyncDelegateCommand usbCommand { get; set; }

        public TopViewViewModel(
            TopViewController selectionController,
            SettingsModel settingsModel
        )
        {
            this.settingsModel = settingsModel;
            this.selectionController = selectionController;

            ethernetCommand = new AsyncDelegateCommand(ethernetClick);
            serialCommand = new AsyncDelegateCommand(serialClick);
            usbCommand = new AsyncDelegateCommand(usbClick);

            AddChainedProperty(settingsModel, nameof(UsbHidEnState));
            AddChainedProperty(settingsModel, nameof(EthernetEnState));
            AddChainedProperty(settingsModel, nameof(SerialEnState));

            // All three state flags are computed from ConnectionType, so a single change of it
            // announces each of them again.
            AddChainedProperty(settingsModel, nameof(ConnectionType), nameof(EthernetState));
            AddChainedProperty(settingsModel, nameof(ConnectionType), nameof(USBState));
            AddChainedProperty(settingsModel, nameof(ConnectionType), nameof(SerialState));

            AddChainedProperty(settingsModel, nameof(DisplayConnectionIcons), nameof(DisplayConnectionIcons));
        }


        /// <summary>
        /// true wenn usb verfügbar, sonst false
        /// </summary>
        public bool UsbHidEnState => settingsModel.UsbHidEnState;

        /// <summary>
        /// true wenn serial verfügbar, sonst false
        /// </summary>
        public bool SerialEnState => settingsModel.SerialEnState;
        /// <summary>
        /// true wenn ethernet verfügbar, sonst false
        /// </summary>
        public bool EthernetEnState => settingsModel.EthernetEnState;


        /// <summary>
        /// Chained with the same name on both sides, so a change of the model's flag is announced
        /// here again.
        /// </summary>
        public bool DisplayConnectionIcons => settingsModel.DisplayConnectionIcons;


        /// <summary>
        /// Passes the literal "ethernet"; serialClick and usbClick differ only in the string they
        /// pass. Each call runs on a pool thread, so any model changes the controller makes are
        /// announced from that thread.
        /// </summary>
        private async Task ethernetClick(object sender)
        {

            await Task.Run(
                () =>
                {
                    selectionController.enDisableGroupBoxes("ethernet");
                });
        }

        private async Task serialClick(object sender)
        {
            await Task.Run(
                () =>
                {
                    selectionController.enDisableGroupBoxes("serial");
                });
        }

        private async Task usbClick(object sender)
        {
            await Task.Run(
                () =>
                {
                    selectionController.enDisableGroupBoxes("usb");
                });
        }


        /// <summary>
        /// ConnectionType holds a single value, so at most one of these three is true. With
        /// ConnectionType.None, all three are false.
        /// </summary>
        public bool EthernetState => (settingsModel.ConnectionType == ConnectionType.Ethernet);
        public bool USBState => (settingsModel.ConnectionType == ConnectionType.Hid);
        public bool SerialState => (settingsModel.ConnectionType == ConnectionType.Serial);

    }
}
