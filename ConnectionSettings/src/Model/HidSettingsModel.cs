namespace ConnectionSettings.Model
{
    using System.Collections.Generic;
    using WpfHelper;

    /// <summary>
    /// Represents a HID device
    /// </summary>
    public class HidDevice
    {
        /// <summary>
        /// Constructor of the device
        /// </summary>
        /// <param name="name">User friendly name of the device</param>
        /// <param name="path">Device path</param>
        public HidDevice(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        private string name;
        private string path;

        /// <summary>
        /// Device name
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// Device ID
        /// </summary>
        public string Path => this.path;

        /// <summary>
        /// Name of device
        /// </summary>
        /// <returns></returns>
        public override string ToString() => this.name;

        /// <summary>
        /// Equal operator
        /// </summary>
        /// <param name="obj">the object to compare</param>
        /// <returns>true on equal</returns>
        public override bool Equals(object obj)
        {
            // Two devices are equal only when both the path and the name match.
            var hidDevice = obj as HidDevice;
            if (hidDevice != null)
            {
                return (this.Path == hidDevice.Path) && (this.Name == hidDevice.Name);
            }
            // For anything that is not a HidDevice, this falls back to reference equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// Uses the same fields as Equals. A null name or path throws here. For example, with
        /// a=name hash and b=path hash, the result is 13*(13*27+a)+b, which is 4563+13a+b, and it
        /// may wrap around on overflow without error.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 27;
            hash = 13 * hash + this.name.GetHashCode();
            hash = 13 * hash + this.path.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Represents the model for USB HID settings
    /// </summary>
    public class HidSettingsModel : ObservableObject
    {
        private List<HidDevice> availableDevices;
        private HidDevice selectedDevice;
        private bool listUnknownDevices;

        /// <summary>
        /// Constructor
        /// </summary>
        public HidSettingsModel()
        {
            this.availableDevices = new List<HidDevice>();
        }

        /// <summary>
        /// Device ID as string
        /// </summary>
        public string DevicePath => this.SelectedDevice?.Path;

        public List<HidDevice> AvailableDevices
        {
            get => this.availableDevices;
            set
            {
                this.availableDevices = value;
                this.RaisePropertyChangedEvent();
            }
        }

        public HidDevice SelectedDevice
        {
            get => this.selectedDevice;
            set
            {
                this.selectedDevice = value;
                this.RaisePropertyChangedEvent();
                // DevicePath has no setter of its own, so its change is raised here along with the
                // selection.
                this.RaisePropertyChangedEvent(nameof(this.DevicePath));
            }
        }

        public bool ListUnknownDevices
        {
            get => this.listUnknownDevices;
            set
            {
                this.listUnknownDevices = value;
                this.RaisePropertyChangedEvent();
            }
        }
    }
}
