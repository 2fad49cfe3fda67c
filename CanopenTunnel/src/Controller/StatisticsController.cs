/*
 * Zeroes the receive and transmit counters for every protocol type on both connections. It also
 * clears each connection's peak ping, last packet counts and peak bus load. Live values are left
 * untouched: the current bus load, the ping minimum and average, and the critical flags all keep
 * their state.
 */
using CanopenTunnel.Model;

namespace CanopenTunnel.Controller
{
    public class StatisticsController
    {
        MainModel mainModel;

        public StatisticsController(MainModel mainModel)
        {
            MainModel = mainModel;
        }

        /// <summary>
        /// The setter is private, so the model is fixed once the constructor has run.
        /// </summary>
        public MainModel MainModel { get => mainModel; private set => mainModel = value; }

        /// <summary>
        /// Only counters and peaks are cleared. PingController.ResetPing is the method that resets
        /// the remaining ping state.
        /// </summary>
        public void ResetStatistics()
        {
            MainModel.CounterModel.PDORxPrimaryCounter = 0;
            MainModel.CounterModel.SDOCsRxPrimaryCounter = 0;
            MainModel.CounterModel.SDOScRxPrimaryCounter = 0;
            MainModel.CounterModel.NMTRxPrimaryCounter = 0;
            MainModel.CounterModel.EMCYRxPrimaryCounter = 0;
            MainModel.CounterModel.SRDORxPrimaryCounter = 0;
            MainModel.CounterModel.NCPRxPrimaryCounter = 0;
            MainModel.CounterModel.ECRxPrimaryCounter = 0;
            MainModel.CounterModel.LSSRxPrimaryCounter = 0;

            MainModel.CounterModel.PDOTxPrimaryCounter = 0;
            MainModel.CounterModel.SDOCsTxPrimaryCounter = 0;
            MainModel.CounterModel.SDOScTxPrimaryCounter = 0;
            MainModel.CounterModel.NMTTxPrimaryCounter = 0;
            MainModel.CounterModel.EMCYTxPrimaryCounter = 0;
            MainModel.CounterModel.SRDOTxPrimaryCounter = 0;
            MainModel.CounterModel.NCPTxPrimaryCounter = 0;
            MainModel.CounterModel.ECTxPrimaryCounter = 0;
            MainModel.CounterModel.LSSTxPrimaryCounter = 0;

            MainModel.CounterModel.PDORxSecondaryCounter = 0;
            MainModel.CounterModel.SDOCsRxSecondaryCounter = 0;
            MainModel.CounterModel.SDOScRxSecondaryCounter = 0;
            MainModel.CounterModel.NMTRxSecondaryCounter = 0;
            MainModel.CounterModel.EMCYRxSecondaryCounter = 0;
            MainModel.CounterModel.SRDORxSecondaryCounter = 0;
            MainModel.CounterModel.NCPRxSecondaryCounter = 0;
            MainModel.CounterModel.ECRxSecondaryCounter = 0;
            MainModel.CounterModel.LSSRxSecondaryCounter = 0;

            MainModel.CounterModel.PDOTxSecondaryCounter = 0;
            MainModel.CounterModel.SDOCsTxSecondaryCounter = 0;
            MainModel.CounterModel.SDOScTxSecondaryCounter = 0;
            MainModel.CounterModel.NMTTxSecondaryCounter = 0;
            MainModel.CounterModel.EMCYTxSecondaryCounter = 0;
            MainModel.CounterModel.SRDOTxSecondaryCounter = 0;
            MainModel.CounterModel.NCPTxSecondaryCounter = 0;
            MainModel.CounterModel.ECTxSecondaryCounter = 0;
            MainModel.CounterModel.LSSTxSecondaryCounter = 0;

            // Setting the peaks to zero lets the next readings rebuild them. Because InitialPing
            // is not set, the next reply over zero becomes PingMax through the ordinary
            // greater-than check. Any bus load reading above zero likewise becomes the new
            // MaxBusLoad and is logged.
            MainModel.PrimaryConnModel.PingMax = 0;
            MainModel.PrimaryConnModel.LastPacketCountPDO = 0;
            MainModel.PrimaryConnModel.LastPacketCountSDO = 0;
            MainModel.PrimaryConnModel.MaxBusLoad = 0;

            MainModel.SecondaryConnModel.PingMax = 0;
            MainModel.SecondaryConnModel.LastPacketCountPDO = 0;
            MainModel.SecondaryConnModel.LastPacketCountSDO = 0;
            MainModel.SecondaryConnModel.MaxBusLoad = 0;
        }
    }
}
