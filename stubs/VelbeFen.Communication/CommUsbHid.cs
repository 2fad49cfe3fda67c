// Stand-in: USB HID devices are hardware. This plain stand-in reports the devices named in the
// environment variable STANDIN_HID_DEVICES ("name|path;name|path"), none when it is unset.
using System;
using System.Collections.Generic;

namespace VelbeFen.Communication
{
    /// <summary>
    /// One attached USB HID device.
    /// </summary>
    public class HidDeviceInfo
    {
        /// <summary>
        /// User friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Device path.
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// USB HID transport.
    /// </summary>
    public static class CommUsbHid
    {
        /// <summary>
        /// Lists the attached devices named in STANDIN_HID_DEVICES.
        /// </summary>
        public static List<HidDeviceInfo> FindBEHDevices(bool listUnknownDevices)
        {
            var devices = new List<HidDeviceInfo>();
            string configured = Environment.GetEnvironmentVariable("STANDIN_HID_DEVICES") ?? string.Empty;
            foreach (string entry in configured.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                devices.Add(new HidDeviceInfo { Name = parts[0], Path = parts.Length > 1 ? parts[1] : parts[0] });
            }
            return devices;
        }
    }
}
