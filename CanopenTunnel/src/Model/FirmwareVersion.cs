/*
 * Stores a firmware major and minor number together with a combined 16-bit value that can be
 * compared numerically.
 */
using System;

namespace CanopenTunnel.Model
{
    public class FirmwareVersion
    {
        public byte Major { get; }
        public byte Minor { get; }

        public ushort Version { get; }

        public FirmwareVersion(byte major, byte minor)
        {
            Major = major;
            Minor = minor;
            // Major goes in the high byte and minor in the low byte, so 1.12 gives 0x010C, and any
            // 1.x version is below every 2.x.
            Version = (ushort)((major << 8) | minor);
        }
    }
}
