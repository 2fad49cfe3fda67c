using System.Linq;
using ConnectionSettings.Model;

namespace ConnectionSettings.Controller
{
    public class HidSettingsController
    {
        private HidSettingsModel model;

        public HidSettingsController(HidSettingsModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Rescans first so the lookup runs against a fresh device list; when no device has the
        /// stored path, the selection left by the rescan is kept.
        /// </summary>
        public void TryRestoreSelectedDeviceByPath(string storedDevicePath)
        {
            SearchHidDevices();

            // Paths are compared with string equality, which is case-sensitive, so a stored path
            // that differs only in letter case will not match.
            HidDevice restored = model.AvailableDevices.Find(dev => dev.Path == storedDevicePath);
            if (restored != null)
            {
                model.SelectedDevice = restored;
            }
        }
        public void SearchHidDevices()
        {
            var newDevices = new System.Collections.Generic.List<HidDevice>();

            foreach (var dev in VelbeFen.Communication.CommUsbHid.FindBEHDevices(false))
            {
                // Only the name and path of each found device are kept.
                var hidDev = new HidDevice(dev.Name, dev.Path);
                newDevices.Add(hidDev);
            }

            // The previous list is replaced as a whole, not merged with the new scan.
            model.AvailableDevices = newDevices;

            // Replaces the selection only when it is absent from the new list; if no devices
            // are found, nothing stays selected.
            if (!newDevices.Contains(model.SelectedDevice))
            {
                model.SelectedDevice = newDevices.FirstOrDefault();
            }
        }
    }
}
