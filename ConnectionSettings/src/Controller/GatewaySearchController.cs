using ConnectionSettings.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;

namespace ConnectionSettings.Controller
{
    /// <summary>
    /// Connects Core to the models: it starts searches and turns the results into gateway entries.
    /// </summary>
    public class GatewaySearchController: ICoreObserver
    {

        private Core core;

        private GatewaySearchModel gatewaySearchModel;

        private EthernetSettingsModel ethernetSettingsModel;

        /// <summary>
        /// The controller starts the search and informs the model about the found gateways.
        /// </summary>
        public GatewaySearchController(GatewaySearchModel gatewaySearchModel, EthernetSettingsModel ethernetSettingsModel)
        {
            // A single Core for the controller's lifetime; its receive port is bound only while a
            // search runs.
            this.core = new Core(this);      
            this.gatewaySearchModel = gatewaySearchModel;
            this.ethernetSettingsModel = ethernetSettingsModel;

        }

        /// <summary>
        /// This method is called by the GUI to start the MAC address search
        /// </summary>
        public void SearchGateways()
        {
            core.StartSearch();
        }

        /// <summary>
        /// This method is called by the core when the search finished.
        /// </summary>
        public void finishedSearching(List<UdpResponse> macs)
        {
            ObservableCollection<GatewaySearchEntry> gatewaySearchEntries = new ObservableCollection<GatewaySearchEntry>();
            foreach (var mac in macs)
            {
                gatewaySearchEntries.Add(new GatewaySearchEntry(mac.IPAddress,mac.DeviceType, mac.MACAddress));
            }
            // The whole collection is replaced, not changed in place, so property change
            // notification fires once.
            gatewaySearchModel.FoundGateways = gatewaySearchEntries;
        }

        public void SetSelectedIpAdr(string ipAdr)
        {
            ethernetSettingsModel.IpAddress = ipAdr;
        }

        /// <summary>
        /// Does nothing visible with the result of a configuration.
        /// </summary>
        public void finishedConfig(bool success, bool configsyntaxerror)
        {
            if(success)
            {
                Console.Write("");
            }
        }

    }



}
