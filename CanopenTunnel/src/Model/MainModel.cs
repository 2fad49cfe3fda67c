/*
 * Bundles the models a consumer needs into one object: counters, filter, a primary and a secondary
 * connection, settings, and the serializable settings. Only SerializableSettingsModel can be
 * replaced after construction.
 */
using CanopenTunnel.Model.Serializable;

namespace CanopenTunnel.Model
{
    public class MainModel
    {
        public MainModel(
            CounterModel counterModel,
            FilterModel filterModel,
            ConnectionModel primaryConnModel,
            ConnectionModel secondaryConnModel,
            SettingsModel settingsModel,
            SerializableSettingsModel serializableSettingsModel
            )
        {
            CounterModel = counterModel;

            PrimaryConnModel = primaryConnModel;
            SecondaryConnModel = secondaryConnModel;

            FilterModel = filterModel;

            SettingsModel = settingsModel;

            SerializableSettingsModel = serializableSettingsModel;

            // Created here rather than passed in, so each MainModel gets its own ExceptionModel.
            ExceptionModel = new ExceptionModel();
        }

        public CounterModel CounterModel { get; }

        public ConnectionModel PrimaryConnModel { get; }

        public ConnectionModel SecondaryConnModel { get; }

        public FilterModel FilterModel { get; }

        public SettingsModel SettingsModel { get; }

        public ExceptionModel ExceptionModel { get; }

        public SerializableSettingsModel SerializableSettingsModel { get; set; }

        /// <summary>
        /// Evaluated on every access, so it follows any replacement of SerializableSettingsModel
        /// and throws if that property is null.
        /// </summary>
        public SerializableProtocolSettings SerializableProtocolSettings => SerializableSettingsModel.SerializableProtocol;
    }
}
