/*
 * Observable holder for serial-port options: the list of port names, the selected port number,
 * baud rate, handshake, parity and stop bits. Every setter stores the value and raises a change
 * notification. SerialSettingsViewModel chains these notifications to its own properties of the
 * same names.
 */
namespace ConnectionSettings.Model
{
    using System.Collections.Generic;
    
    using global::ConnectionSettings.Model.Enum;
    
    using WpfHelper;

    public class SerialSettingsModel : ObservableObject
    {
        public SerialSettingsModel()
        {
            // Starts with an empty list, so the port list is not null before port names are filled
            // in.
            this.serialPorts = new List<string>();
        }

        private List<string> serialPorts;

        private BaudratesSerialport baudratesSerialport;


        private Handshake handshake;


        private Parity parity;


        private StopBits stopBits;


        private ushort selectedPort;

        /// <summary>
        /// Only replacing the list raises a notification. Adding to or clearing the existing List
        /// raises nothing, so views see new port names only when a new list is assigned.
        /// </summary>
        public List<string> SerialPorts
        {
            get => serialPorts;
            set
            {
                serialPorts = value;
                RaisePropertyChangedEvent();
            }
        }

        public ushort  SelectedPort
        {
            get => selectedPort;
            set 
            { 
                selectedPort = value;
                RaisePropertyChangedEvent();
            }
        }


        public BaudratesSerialport BaudratesSerialport
        {
            get => baudratesSerialport;
            set
            {
                baudratesSerialport = value;
                RaisePropertyChangedEvent();
            }
        }


        public Handshake Handshake
        {
            get => handshake;
            set
            {
                handshake = value;
                RaisePropertyChangedEvent();
            }
        }


        public Parity Parity
        {
            get => parity;
            set
            {
                parity = value;
                RaisePropertyChangedEvent();
            }
        }


        public StopBits StopBits
        {
            get => stopBits;
            set
            {
                stopBits = value;
                RaisePropertyChangedEvent();
            }
        }

    }
}
