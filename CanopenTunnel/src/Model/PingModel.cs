using VelbeFen.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CanopenTunnel.Model
{
    /// <summary>
    /// Holds the objects read in rotation to measure round trip and gateway status, plus a
    /// stopwatch for timing them.
    /// </summary>
    public class PingModel
    {
        public List<PingObject> PingObjects { get; set; }
        public int PingObjectIndex { get; set; }
        public System.Diagnostics.Stopwatch Stopwatch { get; }

        /// <summary>
        /// CanStatus is always first; Mk2 gateways add a BusLoad object whose index depends on the
        /// firmware version.
        /// </summary>
        public PingModel(ConnectionModel connModel)
        {
            PingObjects = new List<PingObject>();
            // connModel and its GatewayFirmwareVersion must be non-null when the gateway is Mk2,
            // otherwise the version check below throws.
            PingObjects.Add(new PingObject(0x21A0, 0x03, PingObject.PingObjectType.CanStatus));

            if(connModel.IsMk2Gateway == true)
            {
                //Previously, the Mk2 Gateways had a CANOpen->Ethernet->CAN translation delay in HID motion card mode,
                //so the BusLoad SDO was implemented as a proper SDO with index 3220.
                //This is really inefficient, since every time we need to disable normal tunnel traffic to fetch the value.
                //As part of an optimisation, the Mk2 Gateway was updated to read 3220 directly from memory and send it via SDO reply.
                //If this is the case, we can consider the motion card has no delay. Otherwise, we assume there may be a translation delay.
                if (connModel.GatewayFirmwareVersion.Version >= 0x010C) //v1.12
                {
                    this.PingObjects.Add(new PingObject(0x4220, 0x10, PingObject.PingObjectType.BusLoad));
                }
                else
                {
                    this.PingObjects.Add(new PingObject(0x3220, 0x10, PingObject.PingObjectType.BusLoad));
                }
            }

            // Start from the first object, which is always CanStatus.
            PingObjectIndex = 0;
            Stopwatch = new System.Diagnostics.Stopwatch();
        }

        public PingObject GetPingObject()
        {
            // Throws if the index has been set outside the list.
            return (PingObjects[PingObjectIndex]);
        }

        /// <summary>
        /// Matches an SDO reply to a ping object by index and subindex; returns null if none
        /// matches.
        /// </summary>
        public PingObject GetPingObject(CanPacket sdoPacket)
        {
            foreach (var pingObject in PingObjects)
            {
                // SDO index is little-endian in data bytes 1-2 and the subindex is in byte 3; Data
                // needs at least 4 bytes.
                int index = sdoPacket.Data[1] | sdoPacket.Data[2] << 8;
                int subindex = sdoPacket.Data[3];

                if(pingObject.Index == index && pingObject.Subindex == subindex)
                {
                    return pingObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Advances round-robin and wraps to 0 past the end, so with two objects the index runs
        /// 0,1,0,1.
        /// </summary>
        public PingObject GetNextPingObject()
        {
            PingObjectIndex++;

            if (PingObjectIndex >= PingObjects.Count)
            {
                PingObjectIndex = 0;
            }

            return GetPingObject();
        }

        /// <summary>
        /// Checks only the current object in the rotation, unlike IsAnyPingObject.
        /// </summary>
        public bool IsPingObject(CanPacket sdoPacket)
        {
            int index = sdoPacket.Data[1] | sdoPacket.Data[2] << 8;
            int subindex = sdoPacket.Data[3];

            PingObject pingObject = GetPingObject();
            if (pingObject.Index == index && pingObject.Subindex == subindex)
            {
                return true;
            }

            return false;
        }

        public bool IsAnyPingObject(CanPacket sdoPacket)
        {
            foreach (var pingObject in PingObjects)
            {
                int index = sdoPacket.Data[1] | sdoPacket.Data[2] << 8;
                int subindex = sdoPacket.Data[3];

                if (pingObject.Index == index && pingObject.Subindex == subindex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns None rather than null when the packet matches no ping object.
        /// </summary>
        public PingObject.PingObjectType GetPingObjectType(CanPacket sdoPacket)
        {
            var pingObject = this.GetPingObject(sdoPacket);
            if(pingObject == null)
            {
                return PingObject.PingObjectType.None;
            }

            return pingObject.Type;
        }
    }
}
