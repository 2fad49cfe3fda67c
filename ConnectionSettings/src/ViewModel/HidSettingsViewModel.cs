/*
 * View model for the USB HID panel. It forwards the device list, the selection, the device path
 * and the unknown-device flag from HidSettingsModel, and derives IsEnabled from the shared
 * SettingsModel. The chained properties make model notifications reappear here under the view
 * model's names. The search command runs the controller's HID search on a thread-pool thread.
 */
namespace ConnectionSettings.ViewModel
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::ConnectionSettings.Controller;
    using global::ConnectionSettings.Model;
    using global::ConnectionSettings.Model.Enum;

    using WpfHelper;

    public class HidSettingsViewModel : ObservableObject
    {

        public AsyncDelegateCommand SearchHIDCommand { get; set; }

        private HidSettingsController controller;
        private HidSettingsModel model;
        private SettingsModel settingsModel;


        public HidSettingsViewModel
            (
            HidSettingsController controller,
            HidSettingsModel model,
            SettingsModel settingsModel
            )
        {
            this.controller = controller;
            this.model = model;
            this.settingsModel = settingsModel;


            AddChainedProperty(model, nameof(DevicePath));
            AddChainedProperty(model, nameof(AvailableDevices));
            AddChainedProperty(model, nameof(SelectedDevice));
            AddChainedProperty(model, nameof(ListUnknownDevices));
            // IsEnabled has no field and is computed from ConnectionType, so a change of
            // ConnectionType is announced here as IsEnabled.
            AddChainedProperty(settingsModel, nameof(ConnectionType), nameof(IsEnabled));
            AddChainedProperty(settingsModel, nameof(UsbHidEnState));

            SearchHIDCommand = new AsyncDelegateCommand(SearchHIDClick);

        }

        /// <summary>
        /// used to determine if button search HID shall be hidden or visible
        /// </summary>
        public bool UsbHidEnState => settingsModel.UsbHidEnState;

        /// <summary>
        /// Task.Run keeps the search off the calling thread, so any model updates the controller
        /// makes raise their notifications from that pool thread.
        /// </summary>
        private async Task SearchHIDClick(object sender)
        {

            await Task.Run(() =>
            {
                controller.SearchHidDevices();
            });
        }


        public string DevicePath => model.DevicePath;

        public bool IsEnabled => settingsModel.ConnectionType == ConnectionType.Hid;

        public List<HidDevice> AvailableDevices => model.AvailableDevices;
        public bool ListUnknownDevices => model.ListUnknownDevices;

        /// <summary>
        /// The setter writes through to the model. The model's own notification, and the one it
        /// raises for DevicePath, are chained back here.
        /// </summary>
        public HidDevice SelectedDevice
        {
            get => model.SelectedDevice;
            set => model.SelectedDevice = value;
        }
    }
}
