/*
 * Names the transport kinds; None is 0, the enum's default value.
 */
namespace ConnectionSettings.Model.Enum
{
    public enum ConnectionType
    {
        None,
        Ethernet,
        Serial,
        Hid
    }
}
