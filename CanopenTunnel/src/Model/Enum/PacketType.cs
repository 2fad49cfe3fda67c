/*
 * Classifies CANopen frames by protocol. Each member carries a short display label in Description
 * and a multi-line tooltip in ProtocolToolTipDescription, giving its function code, CAN-ID range
 * and example identifiers. Members take implicit values 0 to 9 in declaration order, so reordering
 * them changes their numeric values.
 */
using System.ComponentModel;
using CanopenTunnel.Model.Util;

namespace CanopenTunnel.Model.Enum
{
    public enum PacketType
    {
        /// <summary>
        /// Declared first, so it has value 0 and is what default(PacketType) yields.
        /// </summary>
        [Description("Unknown")]
        [ProtocolToolTipDescription("N/A")]
        Unknown,
        /// <summary>
        /// One member covers transmit and receive PDOs over function codes 3 to 10; for example,
        /// TPDO1 for node 5 is 0x180 + 5 = 0x185.
        /// </summary>
        [Description("PDO")]
        [ProtocolToolTipDescription("Function Code: 3 - 10\nCAN-ID Range: 0x180 - 0x57F\n\nExamples:\nTPDO1: 0x180 + Node-ID\nRPDO1: 0x200 + Node-ID\nTPDO2: 0x280 + Node-ID\nRPDO2: 0x300 + Node-ID\nTPDO3: 0x380 + Node-ID\nRPDO3: 0x400 + Node-ID\nTPDO4: 0x480 + Node-ID\nRPDO4: 0x500 + Node-ID")]
        PDO,
        /// <summary>
        /// SDO directions are separate members: client-to-server uses 0x600-0x67F, and
        /// server-to-client (SDOsc) uses 0x580-0x5FF.
        /// </summary>
        [Description("SDOcs")]
        [ProtocolToolTipDescription("Function Code: 12\nCAN-ID Range: 0x600 - 0x67F\n\nExamples:\nDefault SDO Client-to-Server: 0x600 + Node-ID")]
        SDOcs,
        [Description("SDOsc")]
        [ProtocolToolTipDescription("Function Code: 11\nCAN-ID Range: 0x580 - 0x5FF\n\nExamples:\nDefault SDO Server-to-Client: 0x580 + Node-ID")]
        SDOsc,
        [Description("NMT")]
        [ProtocolToolTipDescription("Function Code: 0\nCAN-ID Range: 0x000 - 0x07F\n\nExamples:\nNetwork Management: 0x000\nGlobal Failsafe Command: 0x001\nFlying Master: 0x071 - 0x076\nIndicate Active Interface: 0x07F")]
        NMT,
        /// <summary>
        /// The tooltip lists Sync at 0x080 alongside Emergency, since both fall in function code 1.
        /// </summary>
        [Description("EMCY")]
        [ProtocolToolTipDescription("Function Code: 1\nCAN-ID Range: 0x080 - 0x0FF\n\nExamples:\nSync: 0x080\nEmergency: 0x080 + Node-ID")]
        EMCY,
        [Description("SRDO")]
        [ProtocolToolTipDescription("Function Code: 2\nCAN-ID Range: 0x100 - 0x17F\n\nExamples:\nTime-Stamp: 0x100\nSafety-Relevant Data Objects: 0x101 - 0x17F")]
        SRDO,
        [Description("NCP")]
        [ProtocolToolTipDescription("Function Code: 13\nCAN-ID Range: 0x680 - 0x6FF\n\nExamples:\nDynamic SDO Request: 0x6E0\nNode Claiming Procedure: 0x6E1 - 0x6E3\nNode Claiming Procedure: 0x6F0 - 0x6FF")]
        NCP,
        [Description("EC")]
        [ProtocolToolTipDescription("Function Code: 14\nCAN-ID Range: 0x700 - 0x77F\n\nExamples:\nNMT Error Control: 0x700 + Node-ID\n- Heartbeat\n- Node Guarding")]
        EC,
        [Description("LSS")]
        [ProtocolToolTipDescription("Function Code: 15\nCAN-ID Range: 0x780 - 0x7FF\n\nExamples:\nLayer Setting Service Slave: 0x7E4\nLayer Setting Service Master: 0x7E5")]
        LSS,
    }
}
