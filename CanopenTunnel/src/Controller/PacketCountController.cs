/*
 * Tallies CANopen traffic per connection and direction in a shared counter model. CountPacket
 * takes a packet type already worked out elsewhere, for example by
 * PacketAnalyzer.IdentifyPacketType, plus whether the packet was received and which connection it
 * belongs to. For each recognised type it sets that type's transmitting flag, then raises the Rx
 * or Tx total of the Primary or Secondary connection and the matching per-type counter.
 * Unrecognised types raise only the total. Nothing here resets a counter or clears a flag.
 */
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;

namespace CanopenTunnel.Controller
{
    public class PacketCountController
    {
        /// <summary>
        /// Shared model whose counters and flags are changed in place; the instance is kept as
        /// given, so other holders see each update.
        /// </summary>
        private CounterModel counterModel;

        /// <summary>
        /// A null model is stored as is and only fails at the first CountPacket call with a
        /// NullReferenceException.
        /// </summary>
        public PacketCountController (CounterModel counterModel) { 
            this.counterModel = counterModel;
        }

        /// <summary>
        /// Counts in general packets within Tx and Rx depending on the packets COB-ID.
        /// </summary>
        public void CountPacket(PacketType packetType, bool isReceived, Connection connection)
        {
            // Every known case follows the same shape: set the type flag, then pick the
            // connection, then pick Rx or Tx. For Primary or Secondary, each call raises exactly
            // one total counter and, outside the default case, exactly one per-type counter.
            switch (packetType)
            {
                // PacketAnalyzer maps all eight PDO1 to PDO4 tx and rx function codes to this
                // single type, so they share one counter per connection and direction.
                case PacketType.PDO:
                    // The flag is set before the connection check, so it becomes true even for a
                    // connection value other than Primary or Secondary.
                    counterModel.IsPDOTransmitting = true;
                    // A connection value that is neither Primary nor Secondary falls through both
                    // branches and changes no counter.
                    if (connection == Connection.Primary)
                    {
                        // When isReceived is true the Rx counters are used; when it is false the
                        // Tx counters are used.
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            // Example: a PDO received on Primary with both counters at 10 leaves
                            // TotalRxPrimaryCounter and PDORxPrimaryCounter at 11 each.
                            counterModel.PDORxPrimaryCounter++;
                        }
                        else
                        {
                            // Sending on Primary raises the Tx total and PDOTxPrimaryCounter
                            // instead.
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.PDOTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            // The Secondary branch mirrors Primary with its own counters, so the
                            // two connections never share a count.
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.PDORxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.PDOTxSecondaryCounter++;
                        }
                    }
                    break;
                // SDOcs is the type PacketAnalyzer gives to the COBID_FC_SDOrx function code; its
                // counters are kept apart from the SDOsc ones below.
                case PacketType.SDOcs:
                    counterModel.IsSDOCsTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.SDOCsRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.SDOCsTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.SDOCsRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.SDOCsTxSecondaryCounter++;
                        }
                    }
                    break;
                // SDOsc comes from the COBID_FC_SDOtx function code; PacketAnalyzer.IsSdoResponse
                // accepts only this type as an SDO response.
                case PacketType.SDOsc:
                    counterModel.IsSDOScTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.SDOScRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.SDOScTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.SDOScRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.SDOScTxSecondaryCounter++;
                        }
                    }
                    break;
                // NMT packets are those whose COB-ID, masked with 0x780, matches COBID_FC_NMT.
                case PacketType.NMT:
                    // The flag only records that this type has been seen; repeated NMT packets
                    // leave it true.
                    counterModel.IsNMTTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.NMTRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.NMTTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.NMTRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.NMTTxSecondaryCounter++;
                        }
                    }
                    break;
                // EMCY, like the SRDO, NCP, EC and LSS cases below, comes from exactly one
                // function code in PacketAnalyzer.
                case PacketType.EMCY:
                    counterModel.IsEMCYTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.EMCYRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.EMCYTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.EMCYRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.EMCYTxSecondaryCounter++;
                        }
                    }
                    break;
                // SRDO packets get their own flag and counter pair for each connection, separate
                // from the PDO counters.
                case PacketType.SRDO:
                    counterModel.IsSRDOTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.SRDORxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.SRDOTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.SRDORxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.SRDOTxSecondaryCounter++;
                        }
                    }
                    break;
                // NCP comes from the COBID_FC_NCP function code in PacketAnalyzer.
                case PacketType.NCP:
                    counterModel.IsNCPTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.NCPRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.NCPTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.NCPRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.NCPTxSecondaryCounter++;
                        }
                    }
                    break;
                // EC is the type PacketAnalyzer returns for the COBID_FC_ERRCTRL function code, so
                // these counters cover that code.
                case PacketType.EC:
                    counterModel.IsECTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.ECRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.ECTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.ECRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.ECTxSecondaryCounter++;
                        }
                    }
                    break;
                // LSS is the last recognised type; any type not listed above reaches the default
                // case.
                case PacketType.LSS:
                    counterModel.IsLSSTransmitting = true;
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                            counterModel.LSSRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                            counterModel.LSSTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                            counterModel.LSSRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                            counterModel.LSSTxSecondaryCounter++;
                        }
                    }
                    break;
                // Reached by PacketType.Unknown and any other unlisted value: no flag is set and
                // only the totals move, so unknown packets show up only in the totals.
                default:
                    // As in the typed cases, a connection other than Primary or Secondary leaves
                    // every counter untouched here.
                    if (connection == Connection.Primary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxPrimaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxPrimaryCounter++;
                        }
                    }
                    else if (connection == Connection.Secondary)
                    {
                        if (isReceived)
                        {
                            counterModel.TotalRxSecondaryCounter++;
                        }
                        else
                        {
                            counterModel.TotalTxSecondaryCounter++;
                        }
                    }
                    break;
            }
        }
    }
}
