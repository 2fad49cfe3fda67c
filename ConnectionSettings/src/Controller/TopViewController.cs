/*
 * Maps a sender name from the top view onto SettingsModel.ConnectionType.
 */
using ConnectionSettings.Model;
using ConnectionSettings.Model.Enum;
using System;

namespace ConnectionSettings.Controller
{
    /// <summary>
    /// Controller that controlls the top level view
    /// </summary>
    public class TopViewController
    {

        private SettingsModel settingsModel;
        public TopViewController(SettingsModel settingsModel)
        {
            this.settingsModel = settingsModel;
        }


        /// <summary>
        /// Sets the connection type to chosen one.
        /// </summary>
        public void enDisableGroupBoxes(string nameOfSender)
        {
            // Only "ethernet", "serial" and "usb" are recognised, case-sensitively. "usb" selects
            // the Hid type, and any other name leaves the connection type unchanged.
            switch (nameOfSender)
            {
                case "ethernet":
                    settingsModel.ConnectionType = Model.Enum.ConnectionType.Ethernet;
                    break;
                case "serial":
                    settingsModel.ConnectionType = Model.Enum.ConnectionType.Serial;
                    break;
                case "usb":
                    settingsModel.ConnectionType = Model.Enum.ConnectionType.Hid;
                    break;
            }

        }

    }
}
