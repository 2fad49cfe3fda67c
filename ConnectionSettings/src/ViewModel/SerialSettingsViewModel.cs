/*
 * View model for the serial-port panel. It passes baud rate, parity, stop bits, handshake, the
 * port list and the selected port through to SerialSettingsModel, and derives IsEnabled from the
 * connection type in the shared SettingsModel. Chained properties bring model notifications back
 * here under the same names, so the setters here only write the model. The constructor also sets
 * the initial serial options. The default command has the controller restore defaults and then
 * refresh the port list, on a pool thread.
 */
namespace ConnectionSettings.ViewModel
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::ConnectionSettings.Controller;
    using global::ConnectionSettings.Model;
    using global::ConnectionSettings.Model.Enum;

    using WpfHelper;

    public class SerialSettingsViewModel : ObservableObject
    {


        private SerialSettingsModel serialPortModel;

        private SettingsModel settingsModel;

        private SerialSettingsController serialPortController;

        public AsyncDelegateCommand DefaultCommand { get; set; }
        public AsyncDelegateCommand SearchGatewayCommand { get; set; }


        public SerialSettingsViewModel
        (
            SerialSettingsController serialPortController,
            SerialSettingsModel serialPortModel,
            SettingsModel settingsModel
        )
        {
            this.serialPortController = serialPortController;
            this.serialPortModel = serialPortModel;
            this.settingsModel = settingsModel;


            AddChainedProperty(serialPortModel, nameof(BaudratesSerialport));
            AddChainedProperty(serialPortModel, nameof(Parity));
            AddChainedProperty(serialPortModel, nameof(StopBits));
            AddChainedProperty(serialPortModel, nameof(Handshake));
            AddChainedProperty(serialPortModel, nameof(SerialPorts));
            AddChainedProperty(serialPortModel, nameof(SelectedPort));
            // IsEnabled has no field. It is true only for ConnectionType.Serial, and the chain
            // announces it again whenever ConnectionType changes.
            AddChainedProperty(settingsModel, nameof(ConnectionType), nameof(IsEnabled));
            AddChainedProperty(settingsModel, nameof(SerialEnState));


            //set settings for serial port
            serialPortModel.BaudratesSerialport = BaudratesSerialport.baudRateTen;
            // These writes come after the chains, so each one is already forwarded to this view
            // model's properties. They replace whatever the shared model held, every time a
            // SerialSettingsViewModel is constructed.
            serialPortModel.Parity = Parity.none;
            serialPortModel.StopBits = StopBits.one;
            serialPortModel.Handshake = Handshake.none;

            DefaultCommand = new AsyncDelegateCommand(DefaultClick);
            SearchGatewayCommand = new AsyncDelegateCommand(SearchGatewayClick);


        }

        /// <summary>
        /// SerialEnState indicates if serial button shall be hidden or visible in Top View
        /// </summary>
        public bool SerialEnState => settingsModel.SerialEnState;

        /// <summary>
        /// Restores the defaults first and refreshes the port numbers after that, both on one pool
        /// thread, so the refresh always runs after the reset.
        /// </summary>
        private async Task DefaultClick(object sender)
        {

            await Task.Run(() =>
            {
                serialPortController.SetDefaults();

                serialPortController.UpdateSerNumbers();

            });
        }

        private async Task SearchGatewayClick(object sender)
        {
            await Task.Run(
                () => { throw new System.NotImplementedException("Serial Search Geatway is not implemented"); });
        }



        /// <summary>
        /// Read-only pass-through: a new list reaches the view only when the model's SerialPorts is
        /// replaced and that notification is chained here.
        /// </summary>
        public List<string> SerialPorts => serialPortModel.SerialPorts;

        /// <summary>
        /// Being a ushort, the value cannot be negative. Nothing here checks it against the length
        /// of SerialPorts.
        /// </summary>
        public ushort SelectedPort
        {
            get => serialPortModel.SelectedPort;
            set { serialPortModel.SelectedPort = value; }
        }

        public BaudratesSerialport BaudratesSerialport
        {
            get => serialPortModel.BaudratesSerialport;
            set
            {
                serialPortModel.BaudratesSerialport = value;
            }
        }
        public Parity Parity
        {
            get => serialPortModel.Parity;
            set
            {
                serialPortModel.Parity = value;
            }
        }
        public StopBits StopBits
        {
            get => serialPortModel.StopBits;
            set
            {
                serialPortModel.StopBits = value;
            }
        }
        public Handshake Handshake
        {
            get => serialPortModel.Handshake;
            set
            {
                serialPortModel.Handshake = value;
            }
        }

        public bool IsEnabled => settingsModel.ConnectionType == ConnectionType.Serial;
    }
}
