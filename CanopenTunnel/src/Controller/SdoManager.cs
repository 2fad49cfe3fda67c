using CanopenTunnel.Model;
using System;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// Reads and writes the gateway's own objects by blocking expedited SDO transfers to
    /// connModel.GatewayNodeId. Each call holds the link's CanOpen lock for the whole transfer and
    /// returns a CommResult; a failed transfer gives Success false and the reason.
    /// </summary>
    public static class SdoManager
    {
        /// <summary>
        /// Device type; every CANopen node answers it, so it also proves that a node id exists.
        /// </summary>
        public const int DeviceTypeIndex = 0x1000;
        public const int DeviceTypeSubindex = 0x00;

        /// <summary>
        /// Identity object: product code, firmware version (major &lt;&lt; 8 | minor) and serial number.
        /// </summary>
        public const int IdentityIndex = 0x1018;
        public const int ProductCodeSubindex = 0x02;
        public const int FirmwareVersionSubindex = 0x03;
        public const int SerialNumberSubindex = 0x04;

        /// <summary>
        /// MAC address as three 16-bit words, word 0 at subindex 1.
        /// </summary>
        public const int MacAddrIndex = 0x21A1;

        /// <summary>
        /// Licence UID as five 16-bit words, word 0 at subindex 1.
        /// </summary>
        public const int LicenseUidIndex = 0x21A2;

        /// <summary>
        /// The four 32-bit PDO filters of the gateway, subindex 1 to 4.
        /// </summary>
        public const int PdoFilterIndex = 0x21A3;
        public const int PdoFilterCount = 4;

        /// <summary>
        /// The gateway's SDO inhibit time in ms (16 bit).
        /// </summary>
        public const int SdoInhibitTimerIndex = 0x21A4;
        public const int SdoInhibitTimerSubindex = 0x00;

        /// <summary>
        /// Whether a node answers at nodeId (its device type).
        /// </summary>
        public static CommResult ProbeNodeId(ConnectionModel connModel, byte nodeId)
        {
            return Upload(connModel, nodeId, DeviceTypeIndex, DeviceTypeSubindex);
        }

        /// <summary>
        /// The gateway's product code.
        /// </summary>
        public static CommResult ReadProductCode(ConnectionModel connModel)
        {
            return Upload(connModel, connModel.GatewayNodeId, IdentityIndex, ProductCodeSubindex);
        }

        /// <summary>
        /// The gateway's firmware version, major &lt;&lt; 8 | minor.
        /// </summary>
        public static CommResult ReadFirmwareVersion(ConnectionModel connModel)
        {
            return Upload(connModel, connModel.GatewayNodeId, IdentityIndex, FirmwareVersionSubindex);
        }

        /// <summary>
        /// The gateway's serial number.
        /// </summary>
        public static CommResult ReadSerialNumber(ConnectionModel connModel)
        {
            return Upload(connModel, connModel.GatewayNodeId, IdentityIndex, SerialNumberSubindex);
        }

        /// <summary>
        /// Reads MAC word 0 to 2.
        /// </summary>
        public static CommResult ReadMacAddr(ConnectionModel connModel, int word)
        {
            return Upload(connModel, connModel.GatewayNodeId, MacAddrIndex, word + 1);
        }

        /// <summary>
        /// Reads licence UID word 0 to 4.
        /// </summary>
        public static CommResult ReadLicenseUid(ConnectionModel connModel, int word)
        {
            return Upload(connModel, connModel.GatewayNodeId, LicenseUidIndex, word + 1);
        }

        /// <summary>
        /// The four PDO filters.
        /// </summary>
        public static CommResult[] ReadPdoFilters(ConnectionModel connModel)
        {
            var results = new CommResult[PdoFilterCount];
            for (int i = 0; i < PdoFilterCount; i++)
            {
                results[i] = Upload(connModel, connModel.GatewayNodeId, PdoFilterIndex, i + 1);
            }
            return results;
        }

        /// <summary>
        /// Writes the four PDO filters.
        /// </summary>
        public static CommResult[] WritePdoFilters(ConnectionModel connModel, int[] filters)
        {
            var results = new CommResult[PdoFilterCount];
            for (int i = 0; i < PdoFilterCount; i++)
            {
                results[i] = Download(connModel, PdoFilterIndex, i + 1, filters[i], 4);
            }
            return results;
        }

        /// <summary>
        /// The SDO inhibit time in ms.
        /// </summary>
        public static CommResult ReadSdoInhibitTimer(ConnectionModel connModel)
        {
            return Upload(connModel, connModel.GatewayNodeId, SdoInhibitTimerIndex, SdoInhibitTimerSubindex);
        }

        /// <summary>
        /// Writes the SDO inhibit time in ms.
        /// </summary>
        public static CommResult WriteSdoInhibitTimer(ConnectionModel connModel, int milliseconds)
        {
            return Download(connModel, SdoInhibitTimerIndex, SdoInhibitTimerSubindex, milliseconds, 2);
        }

        private static CommResult Upload(ConnectionModel connModel, int nodeId, int index, int subindex)
        {
            return Transfer(connModel, canOpen => (int)canOpen.SdoUl(nodeId, index, subindex));
        }

        private static CommResult Download(ConnectionModel connModel, int index, int subindex, int value, int size)
        {
            return Transfer(connModel, canOpen =>
            {
                canOpen.SdoDl(connModel.GatewayNodeId, index, subindex, (uint)value, size);
                return value;
            });
        }

        private static CommResult Transfer(ConnectionModel connModel, Func<VelbeFen.Communication.CanOpen, int> transfer)
        {
            lock (connModel.CanOpenLockObject)
            {
                if (connModel.CanOpen == null)
                {
                    return new CommResult(false, 0, "Not connected");
                }
                try
                {
                    return new CommResult(transfer(connModel.CanOpen));
                }
                catch (Exception e)
                {
                    return new CommResult(false, 0, e.Message);
                }
            }
        }
    }
}
