/*
 * Groups one primary and one secondary connection record into a single object.
 */
namespace CanopenTunnel.Model.Serializable
{
    public class SerializableConnectionSettings
    {
        public SerializableConnectionSettings()
        {
        }

        /// <summary>
        /// Stores the given references as they are, without copying them; the parameterless
        /// constructor leaves both properties null.
        /// </summary>
        public SerializableConnectionSettings(PrimaryConnectionData primary, SecondaryConnectionData secondary)
        {
            PrimaryConnectionData = primary;
            SecondaryConnectionData = secondary;
        }

        public PrimaryConnectionData PrimaryConnectionData { get; set; }

        public SecondaryConnectionData SecondaryConnectionData { get; set; }
    }
}
