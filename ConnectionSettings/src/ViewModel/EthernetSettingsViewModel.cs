/*
 * Presents the Ethernet connection settings to the view by forwarding each property to the shared
 * EthernetSettingsModel or SettingsModel, and starts a gateway search. The constructor stores the
 * injected objects and registers chained properties so that model changes are raised again here.
 * It then writes a default address, port and gateway type into the model and creates the search
 * command. SearchGatewayClick runs the controller's search and then the modal search window on a
 * worker thread, and it finishes only when that window ends.
 */
using System;

using WpfHelper;
using WpfHelper.View;
namespace ConnectionSettings.ViewModel
{
    using Model;
    using Model.Enum;
    using Controller;
    
    public class EthernetSettingsViewModel : ObservableObject
    {
        EthernetSettingsModel ethernetSettingsModel;
        GatewaySearchModel searchModel;
        SettingsModel settingsModel;
        GatewaySearchViewModel gatewaySearchViewModel;
        EthernetSettingsController ethController;
        /// <summary>
        /// The container injects the window registered as "GatewaySearchWindow"; its ShowDialog
        /// runs the dialog through the window's Dispatcher, so it can be called from the worker
        /// thread below.
        /// </summary>
        IWindow gatewaySearchWindow;

        public AsyncDelegateCommand SearchGatewayCommand { get; set; }

        public EthernetSettingsViewModel(EthernetSettingsController ethController,
                                         EthernetSettingsModel ethernetSettingsModel,
                                         SettingsModel settingsModel,
                                         GatewaySearchModel searchModel,
                                         IWindow gatewaySearchWindow)
                                         : base(false)
        {
            this.ethernetSettingsModel = ethernetSettingsModel;
            this.gatewaySearchWindow = gatewaySearchWindow;
            this.searchModel = searchModel;
            this.settingsModel = settingsModel;
            this.ethController = ethController;

            AddChainedProperty(ethernetSettingsModel, "Baudrate");
            AddChainedProperty(ethernetSettingsModel, "Port");
            AddChainedProperty(ethernetSettingsModel, "PortEnabled", "PortEnabled");
            AddChainedProperty(ethernetSettingsModel, "IpAddress");
            AddChainedProperty(ethernetSettingsModel, "Baudrates");
            AddChainedProperty(ethernetSettingsModel, "CanGatewayTypes");
            AddChainedProperty(ethernetSettingsModel, "GatewayEnabled", "GatewayEnabled");

            // ConnectionType changes are raised here as IsEnabled, the property below that is
            // derived from ConnectionType.
            AddChainedProperty(settingsModel, "ConnectionType", "IsEnabled");

            ethernetSettingsModel.IpAddress = "0.0.0.0";
            ethernetSettingsModel.Port = EthernetPort.Port7235;
            ethernetSettingsModel.CanGatewayTypes = CanGatewayTypes.behE2Can;

            AddChainedProperty(settingsModel, "EthernetEnState");
         
            // The command's task completes only after the search has run and the dialog has
            // closed.
            SearchGatewayCommand = new AsyncDelegateCommand(SearchGatewayClick);
        }

        // reads the state of the settings model; it is a chained property, so
        // changes in the model are forwarded to the view
        public bool EthernetEnState
        {
            get
            {
                return settingsModel.EthernetEnState;
            }
        }


        async private System.Threading.Tasks.Task SearchGatewayClick(object sender)
        {
            // Task.Run moves both steps off the calling thread; the search finishes before the
            // dialog opens, and ShowDialog blocks this worker until the dialog ends.
            await System.Threading.Tasks.Task.Run(() =>
            {
                ethController.SearchGateways();
                gatewaySearchWindow.ShowDialog();
               
            });
            
        }
        /// <summary>
        /// Pass-through with a setter, so a value set from the view goes straight into the shared
        /// model.
        /// </summary>
        public EthernetPort Port
        {
            get { return ethernetSettingsModel.Port; }
            set { ethernetSettingsModel.Port = value; }
        }

        /// <summary>
        /// Read-only here; the view learns of changes only through the chained PortEnabled
        /// notification registered in the constructor.
        /// </summary>
        public bool PortEnabled
        {
            get
            {
                return ethernetSettingsModel.PortEnabled;
            }

        }

        public string IpAddress
        {
            get
            {
                return ethernetSettingsModel.IpAddress;
            }
            set
            {
                ethernetSettingsModel.IpAddress = value;
            }
        }
        public CanGatewayTypes CanGatewayTypes
        {
            get
            {
                return ethernetSettingsModel.CanGatewayTypes;
            }
            set
            {
                ethernetSettingsModel.CanGatewayTypes = value;
            }
        }
        public bool GatewayEnabled
        {
            get
            {
                return ethernetSettingsModel.GatewayEnabled;
            }
        }

        /// <summary>
        /// Backed by a local field rather than a model, so the setter raises its own change
        /// notification.
        /// </summary>
        public GatewaySearchViewModel GatewaySearchViewModel
        {
            set
            {
                gatewaySearchViewModel = value;
                RaisePropertyChangedEvent("GatewaySearchViewModel", null);
            }
            get
            {
                return gatewaySearchViewModel;
            }
        }
        /// <summary>
        /// True only while the selected connection type is Ethernet; Serial or any other type gives
        /// false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return settingsModel.ConnectionType == ConnectionType.Ethernet;
            }
        }

    }
}
