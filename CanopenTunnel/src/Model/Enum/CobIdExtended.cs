/*
 * COB-ID constants: function code bases, the masks to split an identifier, and fixed identifiers.
 * For 0x0185, masking with 0x0780 gives 0x0180, the PDO1tx base, and masking with 0x007F gives
 * node 5.
 */
namespace CanopenTunnel.Model.Enum
{
    public enum CobIdExtended
    {
        //function codes
        COBID_FC_NMT = 0x0000,
        COBID_FC_EMCY = 0x0080,
        COBID_FC_SRDO = 0x0100,
        COBID_FC_PDO1tx = 0x0180,
        COBID_FC_PDO1rx = 0x0200,
        COBID_FC_PDO2tx = 0x0280,
        COBID_FC_PDO2rx = 0x0300,
        COBID_FC_PDO3tx = 0x0380,
        COBID_FC_PDO3rx = 0x0400,
        COBID_FC_PDO4tx = 0x0480,
        COBID_FC_PDO4rx = 0x0500,
        COBID_FC_SDOtx = 0x0580,
        COBID_FC_SDOrx = 0x0600,
        COBID_FC_NCP = 0x0680,
        COBID_FC_ERRCTRL = 0x0700,
        COBID_FC_LSS = 0x0780,
        /// <summary>
        /// Same value as COBID_FC_LSS; with duplicate enum values, ToString may return either name.
        /// </summary>
        COBID_FC_MASK = 0x0780,
        /// <summary>
        /// A shift count, not an identifier: 0x0180 &gt;&gt; 7 gives 3, the function code's index.
        /// </summary>
        COBID_FC_POS = 7,

        //node id
        COBID_NID_MASK = 0x007F,

        //network management (NMT)
        COBID_NMT_MSTR = 0x0000,

        //emergency (EMCY)
        COBID_EMCY_BASE = 0x0080,

        //layer setting services (LSS)
        COBID_LSS_SLV = 0x07E4,
        COBID_LSS_MSTR = 0x07E5,
    }
}
