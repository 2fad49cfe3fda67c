/*
 * Root object that the settings controller serializes to and deserializes from the settings XML
 * file. It holds the protocol switches and five general options.
 */
namespace CanopenTunnel.Model.Serializable
{
    public class SerializableSettingsModel
    {
        public bool ExcludeForceSensors { get; set; } = true;

        public SerializableSettingsModel()
        {
        }

        /// <summary>
        /// The controller's copy methods dereference SerializableProtocol, so any instance they use
        /// needs it set, as this constructor does.
        /// </summary>
        public SerializableSettingsModel(SerializableProtocolSettings serializableProtocolSettings)
        {
            SerializableProtocol = serializableProtocolSettings;
        }

        public SerializableProtocolSettings SerializableProtocol { get; set; }

        public bool AutoConnect { get; set; }

        public bool StartMinimized { get; set; }

        public bool EnablePdoThrottling { get; set; }

        public bool DropForeignSdo { get; set; }
    }
}
