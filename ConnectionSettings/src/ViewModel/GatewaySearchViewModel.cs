/*
 * Backs the gateway search dialog: it exposes the found gateways and the chosen index from
 * GatewaySearchModel, and it turns Refresh, OK and Cancel into controller calls that run on worker
 * threads. OK passes the IP address of the selected gateway to the controller. Like Cancel, it
 * then sets CloseTrigger to signal that the dialog should close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;


using WpfHelper;

namespace ConnectionSettings.ViewModel
{
    using Model;
    using Controller;
    using System.Collections.ObjectModel;

    public class GatewaySearchViewModel : ObservableObject
    {
        GatewaySearchModel model;
        GatewaySearchController controller;

        private bool closeTrigger;

        public AsyncDelegateCommand RefreshGatewaysCommand { get; set; }
        public AsyncDelegateCommand OKCommand { get; set; }
        public AsyncDelegateCommand CancelCommand { get; set; }

        public GatewaySearchViewModel(GatewaySearchController controller,
                                      GatewaySearchModel model)
            : base(false)
        {
            this.controller = controller;
            this.model = model;

            AddChainedProperty(model, "FoundGateways");
            // SelectedIndex is chained twice, so one change in the model raises both
            // IsGatewaySelected and SelectedIndex.
            AddChainedProperty(model, "SelectedIndex", "IsGatewaySelected");
            AddChainedProperty(model, "SelectedIndex");
            
            RefreshGatewaysCommand = new AsyncDelegateCommand(refreshGatewaysClick);
            OKCommand = new AsyncDelegateCommand(OKClick);
            CancelCommand = new AsyncDelegateCommand(CancelClick);
        }

        private async System.Threading.Tasks.Task CancelClick(object sender)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                CloseTrigger = true;
            });
        }
        private async System.Threading.Tasks.Task OKClick(object sender)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Requires SelectedIndex to point into FoundGateways, while IsGatewaySelected
                // checks only that it is above -1. With index 2, the third entry's IPAddress is
                // passed as its string form, and only then is CloseTrigger set.
                controller.SetSelectedIpAdr(model.FoundGateways.ElementAt(model.SelectedIndex).IPAddress.ToString());
                CloseTrigger = true;
            });
        }

        public void asynClose(object sender)
        {
            
            sender.GetType();
        }
        private async System.Threading.Tasks.Task refreshGatewaysClick(object sender)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                controller.SearchGateways();
            });
        }

        public int SelectedIndex
        {
            get
            {
                return model.SelectedIndex;
            }
            set
            {
                model.SelectedIndex = value;
            }
        }

        public bool IsGatewaySelected
        {
            get
            {
                // -1 means nothing is selected; 0 already selects the first gateway.
                return model.SelectedIndex > -1;
            }
        }
        
        public ObservableCollection<GatewaySearchEntry> FoundGateways
        {
            get { return model.FoundGateways; }
        }

        /// <summary>
        /// Each set raises the notification, even when true is written again, so a second OK or
        /// Cancel still signals listeners.
        /// </summary>
        public bool CloseTrigger
        {
            get
            {
                return closeTrigger;
            }
            set
            {
                closeTrigger = value;
                RaisePropertyChangedEvent("CloseTrigger", null);
            }
        }
    }
}
