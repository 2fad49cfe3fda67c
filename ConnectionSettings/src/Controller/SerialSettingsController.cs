/*
 * Fills SerialSettingsModel. SetDefaults assigns fixed line settings, and UpdateSerNumbers
 * refreshes the list of port names that FileHandlingController checks before it restores a saved
 * port.
 */
using ConnectionSettings.Model;
using ConnectionSettings.Model.Enum;
using System.Collections.Generic;
using System.IO.Ports;

namespace ConnectionSettings.Controller
{
    public class SerialSettingsController
    {
        private SerialSettingsModel serialPortModel;

        public SerialSettingsController(SerialSettingsModel model)
        {
            serialPortModel = model;
        }

        /// <summary>
        /// Set the default configuration of the serial port.
        /// </summary>
        public void SetDefaults()
        {
            // baudRateTen carries the description 115200; the remaining lines select one stop bit,
            // no parity and no handshake.
            serialPortModel.BaudratesSerialport = BaudratesSerialport.baudRateTen;
            serialPortModel.StopBits = Model.Enum.StopBits.one;
            serialPortModel.Parity = Model.Enum.Parity.none;
            serialPortModel.Handshake = Model.Enum.Handshake.none;

        }

        /// <summary>
        /// Updates the names of all serial ports.
        /// </summary>
        public void UpdateSerNumbers()
        {
            // A new list replaces the old one instead of being updated in place.
            serialPortModel.SerialPorts = new List<string>(SerialPort.GetPortNames());
        }

    }
}
