/*
 * Top-level model that bundles the gateway-search model and the settings model, so one object can
 * carry both. The constructor stores them without raising notifications. Only a later replacement
 * through the properties notifies listeners.
 */
namespace ConnectionSettings.Model
{
    using WpfHelper;




    public class RootModel : ObservableObject
    {


        private GatewaySearchModel gatewaySearchModel;

        private SettingsModel settingsModel;

        public RootModel(

            GatewaySearchModel gatewaySearchModel,

            SettingsModel settingsModel

            )
        {

            this.gatewaySearchModel = gatewaySearchModel;

            this.settingsModel = settingsModel;

        }

        public SettingsModel SettingsModel
        {
            get => settingsModel;
            set
            {
                settingsModel = value;
                RaisePropertyChangedEvent();
            }
        }

        public GatewaySearchModel GatewaySearchModel
        {
            get => gatewaySearchModel;
            set
            {
                gatewaySearchModel = value;
                RaisePropertyChangedEvent();
            }
        }

    }
}
