/*
 * Describes one polled ping object by its object index, subindex and the kind of value it carries,
 * all fixed at construction.
 */
using System;

namespace CanopenTunnel.Model
{
    public class PingObject
    {
        public enum PingObjectType
        {
            /// <summary>
            /// Returned by PingModel when a packet matches none of its ping objects.
            /// </summary>
            None,
            CanStatus,
            BusLoad //gateway bus load
        };

        public int Index { get; }
        public int Subindex { get; }
        public PingObjectType Type { get; }

        public PingObject(int index, int subindex, PingObjectType type)
        {
            Index = index;
            Subindex = subindex;
            Type = type;
        }
    }
}
