/*
 * Builds the whole graph from plain constructors. Nine protocol models for each connection feed
 * the counter and filter models. One settings snapshot is shared by both connection models. The
 * application and connection settings parts are wired to SettingsController through an event, and
 * the finished parts come together in a single MainViewModel.
 */
using CanopenTunnel.Controller;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Serializable;
using CanopenTunnel.View;
using CanopenTunnel.ViewModel;
using ConnectionSettings.Controller;
using ConnectionSettings.Model;
using System.Linq;

namespace CanopenTunnel
{
    /// <summary>
    /// Builds the program's object graph once, for the WPF program and for a headless run.
    /// </summary>
    public static class TunnelStart
    {
        /// <summary>
        /// Creates the models, controllers and view models. The application settings controller
        /// comes first, so a first start writes its defaults before SettingsController reads the
        /// same file. connectionSettingsView is the connection settings window.
        /// </summary>
        public static MainViewModel Build(IConnectionSettings connectionSettingsView)
        {
            // In the parameter order of CounterModel and FilterModel: lss before emcy, then ec, srdo, ncp.
            PacketType[] types = { PacketType.PDO, PacketType.SDOcs, PacketType.SDOsc, PacketType.NMT, PacketType.LSS, PacketType.EMCY, PacketType.EC, PacketType.SRDO, PacketType.NCP };
            // Index i refers to the same packet type in p, s and m, because all three arrays are
            // projected from types in its order.
            ProtocolPerConnectionModel[] p = types.Select(type => new ProtocolPerConnectionModel(type, Connection.Primary)).ToArray();
            ProtocolPerConnectionModel[] s = types.Select(type => new ProtocolPerConnectionModel(type, Connection.Secondary)).ToArray();
            // Pairs the primary and secondary models of each type; for example, m[4] is LSS, built
            // from p[4] and s[4].
            ProtocolModel[] m = types.Select((type, i) => new ProtocolModel(type, p[i], s[i])).ToArray();
            // The arguments are taken in blocks of m, then p, then s, each in the order of types,
            // so reordering types reorders every block.
            var counterModel = new CounterModel(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8],
                p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8],
                s[0], s[1], s[2], s[3], s[4], s[5], s[6], s[7], s[8]);
            var filterModel = new FilterModel(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8]);

            var snapshot = new ActiveConnSettingsSnapshot();
            // Both links get the same snapshot instance, so a single copy of the settings before a
            // connect serves both of them.
            var primaryConnModel = new ConnectionModel(null, snapshot, Connection.Primary);
            var secondaryConnModel = new ConnectionModel(null, snapshot, Connection.Secondary);
            // This SerializableSettingsModel is a separate instance from the one created for
            // ApplicationSettingsController below; the two share no state in memory.
            var mainModel = new MainModel(counterModel, filterModel, primaryConnModel, secondaryConnModel, new Model.SettingsModel(), new SerializableSettingsModel(new SerializableProtocolSettings()));

            var applicationSettingsModel = new ApplicationSettingsModel();
            var applicationSettingsViewModel = new ApplicationSettingsViewModel(applicationSettingsModel,
                new ApplicationSettingsController(applicationSettingsModel, new SerializableSettingsModel(new SerializableProtocolSettings())));
            var connectionSettingsModel = new ConnectionSettingsModel(new SerializableConnectionSettings(new PrimaryConnectionData(), new SecondaryConnectionData()));
            var connSettingsFileController = new ConnSettingsFileController(connectionSettingsModel);
            var settingsController = new SettingsController(mainModel, snapshot, connectionSettingsModel);
            // Applying the dialog calls settingsController, which lets new application settings
            // reach the running tunnel without a restart.
            applicationSettingsViewModel.SettingsApplied += settingsController.OnApplicationSettingsApplied;
            var mainController = new MainController(new CommunicationController(mainModel, new PingController(mainModel), settingsController), settingsController, new StatisticsController(mainModel));

            var gatewaySearchModel = new GatewaySearchModel();
            var uiConnSettings = new UIConnSettings();
            // The gatewaySearchModel passed to GatewaySearchController is the same one given to
            // ConnectionSettingsController, so SearchGateways reads exactly the results that the
            // search fills in.
            var connectionSettingsController = new ConnectionSettingsController(connectionSettingsModel, uiConnSettings, connSettingsFileController,
                new GatewaySearchController(gatewaySearchModel, new EthernetSettingsModel()), gatewaySearchModel);

            // The protocol view models are ordered by ProtocolType value, not by the order of
            // types, so the list on screen can differ from the constructor order.
            return new MainViewModel(mainController,
                new ConnectionViewModel(mainModel, primaryConnModel),
                new ConnectionViewModel(mainModel, secondaryConnModel),
                m.OrderBy(protocol => protocol.ProtocolType).Select(protocol => new ProtocolViewModel(protocol)),
                new ConnectionSettingsViewModel(uiConnSettings, connectionSettingsController, connectionSettingsView),
                applicationSettingsViewModel);
        }
    }
}
