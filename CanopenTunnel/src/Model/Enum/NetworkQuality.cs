/*
 * Same five ranks and values as BusLoadStatus, but without display text.
 */
namespace CanopenTunnel.Model.Enum
{
    public enum NetworkQuality
    {
        None = 0,
        Excellent = 1,
        Good = 2,
        Acceptable = 3,
        Poor = 4,
    }
}
