/*
 * Gathers the traffic counters and transmit flags of nine protocols into one bindable object
 * covering a primary and a secondary connection. Each per-protocol counter and flag property reads
 * and writes straight through to a ProtocolPerConnectionModel or ProtocolModel passed to the
 * constructor, and raises nothing on this object. The four totals are different: they live in this
 * class's own fields and notify from their own setters. They are set independently and are never
 * computed from the per-protocol counters. RaiseUpdate walks the eighteen per-connection models in
 * a fixed order and asks each one to raise its own update.
 */
using CanopenTunnel.Model.Enum;
using System;
using System.Collections.Generic;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class CounterModel : ObservableObject
    {
        #region Private members
        /// <summary>
        /// One model per protocol. This class uses these models only for their
        /// IsProtocolTransmitting flag. The same nine protocols appear in every field group below.
        /// </summary>
        private ProtocolModel _pdoModel;
        private ProtocolModel _sdoCsModel;
        private ProtocolModel _sdoScModel;
        private ProtocolModel _nmtModel;
        private ProtocolModel _emcyModel;
        private ProtocolModel _srdoModel;
        private ProtocolModel _ncpModel;
        private ProtocolModel _ecModel;
        private ProtocolModel _lssModel;

        /// <summary>
        /// Per-protocol counters for the primary connection. Each property named with Primary in
        /// the RX and TX regions forwards its RxCounter or TxCounter to one of these models.
        /// </summary>
        private ProtocolPerConnectionModel _pdoPrimaryModel;
        private ProtocolPerConnectionModel _sdoCsPrimaryModel;
        private ProtocolPerConnectionModel _sdoScPrimaryModel;
        private ProtocolPerConnectionModel _nmtPrimaryModel;
        private ProtocolPerConnectionModel _emcyPrimaryModel;
        private ProtocolPerConnectionModel _srdoPrimaryModel;
        private ProtocolPerConnectionModel _ncpPrimaryModel;
        private ProtocolPerConnectionModel _ecPrimaryModel;
        private ProtocolPerConnectionModel _lssPrimaryModel;

        /// <summary>
        /// Secondary-connection counterparts of the fields above. They back the properties named
        /// with Secondary.
        /// </summary>
        private ProtocolPerConnectionModel _pdoSecondaryModel;
        private ProtocolPerConnectionModel _sdoCsSecondaryModel;
        private ProtocolPerConnectionModel _sdoScSecondaryModel;
        private ProtocolPerConnectionModel _nmtSecondaryModel;
        private ProtocolPerConnectionModel _emcySecondaryModel;
        private ProtocolPerConnectionModel _srdoSecondaryModel;
        private ProtocolPerConnectionModel _ncpSecondaryModel;
        private ProtocolPerConnectionModel _ecSecondaryModel;
        private ProtocolPerConnectionModel _lssSecondaryModel;

        /// <summary>
        /// Holds all eighteen per-connection models, primary ones first and then secondary ones.
        /// The constructor fills it once, and only RaiseUpdate iterates it.
        /// </summary>
        private List<ProtocolPerConnectionModel> _protocolPerConnectionModels;

        /// <summary>
        /// These totals are kept here rather than derived. Setting a per-protocol counter does not
        /// change them, and setting a total does not touch any per-protocol counter.
        /// </summary>
        private int _totalRxPrimaryCounter;
        private int _totalRxSecondaryCounter;
        private int _totalTxPrimaryCounter;
        private int _totalTxSecondaryCounter;

        /// <summary>
        /// Backing value for TrialTime. Only that property's setter changes it.
        /// </summary>
        private TimeSpan _trialTime;

        #endregion

        /// <summary>
        /// Every argument has one of two types, so a swapped argument still compiles and silently
        /// mixes up protocols. Note that lss comes fifth, right after nmt, in each of the three
        /// groups, which differs from the field order. Arguments are stored without null checks. A
        /// null one surfaces as a NullReferenceException when its property is read or written, and
        /// for per-connection models also from RaiseUpdate.
        /// </summary>
        public CounterModel(ProtocolModel pdo, ProtocolModel sdoCs, ProtocolModel sdoSc,ProtocolModel nmt, ProtocolModel lss, ProtocolModel emcy, ProtocolModel ec, ProtocolModel srdo, ProtocolModel ncp,
            ProtocolPerConnectionModel pdoPrimaryModel, ProtocolPerConnectionModel sdoCsPrimaryModel, ProtocolPerConnectionModel sdoScPrimaryModel, ProtocolPerConnectionModel nmtPrimaryModel,ProtocolPerConnectionModel lssPrimaryModel,
            ProtocolPerConnectionModel emcyPrimaryModel, ProtocolPerConnectionModel ecPrimaryModel, ProtocolPerConnectionModel srdoPrimaryModel, ProtocolPerConnectionModel ncpPrimaryModel,
            ProtocolPerConnectionModel pdoSecondaryModel, ProtocolPerConnectionModel sdoCsSecondaryModel, ProtocolPerConnectionModel sdoScSecondaryModel, ProtocolPerConnectionModel nmtSecondaryModel,ProtocolPerConnectionModel lssSecondaryModel,
            ProtocolPerConnectionModel emcySecondaryModel, ProtocolPerConnectionModel ecSecondaryModel, ProtocolPerConnectionModel srdoSecondaryModel, ProtocolPerConnectionModel ncpSecondaryModel)
        {
            _pdoModel = pdo;
            _sdoCsModel = sdoCs;
            _sdoScModel = sdoSc;
            _nmtModel = nmt;
            _lssModel = lss;
            _emcyModel = emcy;
            _ecModel = ec;
            _srdoModel = srdo;
            _ncpModel = ncp;

            _pdoPrimaryModel = pdoPrimaryModel;
            _sdoCsPrimaryModel = sdoCsPrimaryModel;
            _sdoScPrimaryModel = sdoScPrimaryModel;
            _nmtPrimaryModel = nmtPrimaryModel;
            _lssPrimaryModel = lssPrimaryModel;
            _emcyPrimaryModel = emcyPrimaryModel;
            _ecPrimaryModel = ecPrimaryModel;
            _srdoPrimaryModel = srdoPrimaryModel;
            _ncpPrimaryModel = ncpPrimaryModel;

            _pdoSecondaryModel = pdoSecondaryModel;
            _sdoCsSecondaryModel = sdoCsSecondaryModel;
            _sdoScSecondaryModel = sdoScSecondaryModel;
            _nmtSecondaryModel = nmtSecondaryModel;
            _lssSecondaryModel = lssSecondaryModel;
            _emcySecondaryModel = emcySecondaryModel;
            _ecSecondaryModel = ecSecondaryModel;
            _srdoSecondaryModel = srdoSecondaryModel;
            _ncpSecondaryModel = ncpSecondaryModel;

            // The list order fixes the order in which RaiseUpdate reaches the models. If the same
            // instance is passed for two parameters, it is added twice and updated twice per call.
            _protocolPerConnectionModels = new List<ProtocolPerConnectionModel>();
            _protocolPerConnectionModels.Add(_pdoPrimaryModel);
            _protocolPerConnectionModels.Add(_sdoCsPrimaryModel);
            _protocolPerConnectionModels.Add(_sdoScPrimaryModel);
            _protocolPerConnectionModels.Add(_nmtPrimaryModel);
            _protocolPerConnectionModels.Add(_emcyPrimaryModel);
            _protocolPerConnectionModels.Add(_ecPrimaryModel);
            _protocolPerConnectionModels.Add(_lssPrimaryModel);
            _protocolPerConnectionModels.Add(_srdoPrimaryModel);
            _protocolPerConnectionModels.Add(_ncpPrimaryModel);
            _protocolPerConnectionModels.Add(_pdoSecondaryModel);
            _protocolPerConnectionModels.Add(_sdoCsSecondaryModel);
            _protocolPerConnectionModels.Add(_sdoScSecondaryModel);
            _protocolPerConnectionModels.Add(_nmtSecondaryModel);
            _protocolPerConnectionModels.Add(_emcySecondaryModel);
            _protocolPerConnectionModels.Add(_ecSecondaryModel);
            _protocolPerConnectionModels.Add(_lssSecondaryModel);
            _protocolPerConnectionModels.Add(_srdoSecondaryModel);
            _protocolPerConnectionModels.Add(_ncpSecondaryModel);
        }

        #region RX Rate
        /// <summary>
        /// Total number of protocol packets received over all active connections
        /// </summary>
        public int TotalRxCounter { get { return TotalRxPrimaryCounter + TotalRxSecondaryCounter; } }

        /// <summary>
        /// Setting this raises change for itself and for TotalRxCounter, which has no field and
        /// must be re-read by listeners. For example, with 5 here and 3 in TotalRxSecondaryCounter,
        /// TotalRxCounter reads 8.
        /// </summary>
        public int TotalRxPrimaryCounter
        {
            get { return _totalRxPrimaryCounter; }
            set
            {
                _totalRxPrimaryCounter = value;
                RaisePropertyChangedEvent("TotalRxPrimaryCounter");
                RaisePropertyChangedEvent(nameof(TotalRxCounter));
            }
        }

        /// <summary>
        /// Like every per-protocol counter property, this stores the value on the primary PDO model
        /// and raises nothing on this object. A binding to this property therefore refreshes only
        /// when some other notification fires.
        /// </summary>
        public int PDORxPrimaryCounter
        {
            get => _pdoPrimaryModel.RxCounter;
            set => _pdoPrimaryModel.RxCounter = value;
        }

        public int SDOCsRxPrimaryCounter
        {
            get => _sdoCsPrimaryModel.RxCounter;
            set => _sdoCsPrimaryModel.RxCounter = value;
        }

        public int SDOScRxPrimaryCounter
        {
            get => _sdoScPrimaryModel.RxCounter;
            set => _sdoScPrimaryModel.RxCounter = value;
        }

        public int NMTRxPrimaryCounter
        {
            get => _nmtPrimaryModel.RxCounter;
            set => _nmtPrimaryModel.RxCounter = value;
        }

        public int EMCYRxPrimaryCounter
        {
            get => _emcyPrimaryModel.RxCounter;
            set => _emcyPrimaryModel.RxCounter = value;
        }

        public int ECRxPrimaryCounter
        {
            get => _ecPrimaryModel.RxCounter;
            set => _ecPrimaryModel.RxCounter = value;
        }

        public int LSSRxPrimaryCounter
        {
            get => _lssPrimaryModel.RxCounter;
            set => _lssPrimaryModel.RxCounter = value;
        }

        public int SRDORxPrimaryCounter
        {
            get => _srdoPrimaryModel.RxCounter;
            set => _srdoPrimaryModel.RxCounter = value;
        }

        public int NCPRxPrimaryCounter
        {
            get => _ncpPrimaryModel.RxCounter;
            set => _ncpPrimaryModel.RxCounter = value;
        }

        /// <summary>
        /// Mirrors TotalRxPrimaryCounter for the secondary connection. Both setters raise
        /// TotalRxCounter, because that sum reads both fields, and without it listeners would keep
        /// a stale combined value.
        /// </summary>
        public int TotalRxSecondaryCounter
        {
            get { return _totalRxSecondaryCounter; }
            set
            {
                _totalRxSecondaryCounter = value;
                RaisePropertyChangedEvent("TotalRxSecondaryCounter");
                RaisePropertyChangedEvent(nameof(TotalRxCounter));
            }
        }

        public int PDORxSecondaryCounter
        {
            get => _pdoSecondaryModel.RxCounter;
            set => _pdoSecondaryModel.RxCounter = value;
        }

        public int SDOCsRxSecondaryCounter
        {
            get => _sdoCsSecondaryModel.RxCounter;
            set => _sdoCsSecondaryModel.RxCounter = value;
        }

        public int SDOScRxSecondaryCounter
        {
            get => _sdoScSecondaryModel.RxCounter;
            set => _sdoScSecondaryModel.RxCounter = value;
        }

        public int NMTRxSecondaryCounter
        {
            get => _nmtSecondaryModel.RxCounter;
            set => _nmtSecondaryModel.RxCounter = value;
        }

        public int EMCYRxSecondaryCounter
        {
            get => _emcySecondaryModel.RxCounter;
            set => _emcySecondaryModel.RxCounter = value;
        }

        public int ECRxSecondaryCounter
        {
            get => _ecSecondaryModel.RxCounter;
            set => _ecSecondaryModel.RxCounter = value;
        }

        public int LSSRxSecondaryCounter
        {
            get => _lssSecondaryModel.RxCounter;
            set => _lssSecondaryModel.RxCounter = value;
        }

        public int SRDORxSecondaryCounter
        {
            get => _srdoSecondaryModel.RxCounter;
            set => _srdoSecondaryModel.RxCounter = value;
        }

        public int NCPRxSecondaryCounter
        {
            get => _ncpSecondaryModel.RxCounter;
            set => _ncpSecondaryModel.RxCounter = value;
        }


        #endregion

        #region TX Rate
        /// <summary>
        /// Total number of protocol packets transmitted over all active connections
        /// </summary>
        public int TotalTxCounter { get { return TotalTxPrimaryCounter + TotalTxSecondaryCounter; } }
        /// <summary>
        /// Follows the same pattern as the RX totals. It raises its own name and TotalTxCounter,
        /// which is the sum of this value and TotalTxSecondaryCounter.
        /// </summary>
        public int TotalTxPrimaryCounter
        {
            get { return _totalTxPrimaryCounter; }
            set
            {
                _totalTxPrimaryCounter = value;
                RaisePropertyChangedEvent("TotalTxPrimaryCounter");
                RaisePropertyChangedEvent(nameof(TotalTxCounter));
            }
        }

        /// <summary>
        /// TX properties read and write TxCounter on the same per-connection models the RX
        /// properties use. So one model holds both directions for its protocol and connection.
        /// </summary>
        public int PDOTxPrimaryCounter
        {
            get => _pdoPrimaryModel.TxCounter;
            set => _pdoPrimaryModel.TxCounter = value;
        }

        public int SDOCsTxPrimaryCounter
        {
            get => _sdoCsPrimaryModel.TxCounter;
            set => _sdoCsPrimaryModel.TxCounter = value;
        }

        public int SDOScTxPrimaryCounter
        {
            get => _sdoScPrimaryModel.TxCounter;
            set => _sdoScPrimaryModel.TxCounter = value;
        }

        public int NMTTxPrimaryCounter
        {
            get => _nmtPrimaryModel.TxCounter;
            set => _nmtPrimaryModel.TxCounter = value;
        }

        public int EMCYTxPrimaryCounter
        {
            get => _emcyPrimaryModel.TxCounter;
            set => _emcyPrimaryModel.TxCounter = value;
        }

        public int ECTxPrimaryCounter
        {
            get => _ecPrimaryModel.TxCounter;
            set => _ecPrimaryModel.TxCounter = value;
        }

        public int LSSTxPrimaryCounter
        {
            get => _lssPrimaryModel.TxCounter;
            set => _lssPrimaryModel.TxCounter = value;
        }

        public int SRDOTxPrimaryCounter
        {
            get => _srdoPrimaryModel.TxCounter;
            set => _srdoPrimaryModel.TxCounter = value;
        }

        public int NCPTxPrimaryCounter
        {
            get => _ncpPrimaryModel.TxCounter;
            set => _ncpPrimaryModel.TxCounter = value;
        }

        /// <summary>
        /// Secondary TX total. Like its primary counterpart, it raises the combined TotalTxCounter
        /// after its own name.
        /// </summary>
        public int TotalTxSecondaryCounter
        {
            get { return _totalTxSecondaryCounter; }
            set
            {
                _totalTxSecondaryCounter = value;
                RaisePropertyChangedEvent("TotalTxSecondaryCounter");
                RaisePropertyChangedEvent(nameof(TotalTxCounter));
            }
        }

        public int PDOTxSecondaryCounter
        {
            get => _pdoSecondaryModel.TxCounter;
            set => _pdoSecondaryModel.TxCounter = value;
        }

        public int SDOCsTxSecondaryCounter
        {
            get => _sdoCsSecondaryModel.TxCounter;
            set => _sdoCsSecondaryModel.TxCounter = value;
        }

        public int SDOScTxSecondaryCounter
        {
            get => _sdoScSecondaryModel.TxCounter;
            set => _sdoScSecondaryModel.TxCounter = value;
        }

        public int NMTTxSecondaryCounter
        {
            get => _nmtSecondaryModel.TxCounter;
            set => _nmtSecondaryModel.TxCounter = value;
        }

        public int EMCYTxSecondaryCounter
        {
            get => _emcySecondaryModel.TxCounter;
            set => _emcySecondaryModel.TxCounter = value;
        }

        public int ECTxSecondaryCounter
        {
            get => _ecSecondaryModel.TxCounter;
            set => _ecSecondaryModel.TxCounter = value;
        }

        public int LSSTxSecondaryCounter
        {
            get => _lssSecondaryModel.TxCounter;
            set => _lssSecondaryModel.TxCounter = value;
        }

        public int SRDOTxSecondaryCounter
        {
            get => _srdoSecondaryModel.TxCounter;
            set => _srdoSecondaryModel.TxCounter = value;
        }

        public int NCPTxSecondaryCounter
        {
            get => _ncpSecondaryModel.TxCounter;
            set => _ncpSecondaryModel.TxCounter = value;
        }

        #endregion

        /// <summary>
        /// Transmit flags are per protocol, not per connection. Each one reads and writes
        /// IsProtocolTransmitting on a protocol model, and no notification is raised here.
        /// </summary>
        public bool IsPDOTransmitting
        { 
            get => _pdoModel.IsProtocolTransmitting; 

            set => _pdoModel.IsProtocolTransmitting = value; 
        }
        public bool IsSDOCsTransmitting 
        {
            get => _sdoCsModel.IsProtocolTransmitting;

            set => _sdoCsModel.IsProtocolTransmitting = value;
        }

        public bool IsSDOScTransmitting
        {
            get => _sdoScModel.IsProtocolTransmitting;

            set => _sdoScModel.IsProtocolTransmitting = value;
        }

        public bool IsNMTTransmitting
        {

            get => _nmtModel.IsProtocolTransmitting;

            set => _nmtModel.IsProtocolTransmitting = value;
        }

        public bool IsLSSTransmitting
        {

            get => _lssModel.IsProtocolTransmitting;

            set => _lssModel.IsProtocolTransmitting = value;
        }

        public bool IsSRDOTransmitting
        {
            get => _srdoModel.IsProtocolTransmitting;

            set => _srdoModel.IsProtocolTransmitting = value;
        }

        public bool IsNCPTransmitting
        {
            get => _ncpModel.IsProtocolTransmitting;

            set => _ncpModel.IsProtocolTransmitting = value;
        }

        public bool IsEMCYTransmitting
        {
            get => _emcyModel.IsProtocolTransmitting;

            set => _emcyModel.IsProtocolTransmitting = value;
        }

        public bool IsECTransmitting
        {
            get =>  _ecModel.IsProtocolTransmitting;

            set => _ecModel.IsProtocolTransmitting = value;
        }
        

        /// <summary>
        /// Calls RaiseUpdate on each of the eighteen per-connection models in list order. It does
        /// nothing for the totals or TrialTime, which notify from their own setters.
        /// </summary>
        public void RaiseUpdate()
        {
            foreach(var protocolConnectionModel in _protocolPerConnectionModels)
            {
                protocolConnectionModel.RaiseUpdate();                
            }
        }

        /// <summary>
        /// The setter raises a string literal rather than nameof. If this property is renamed, the
        /// string must change too, or listeners miss the update.
        /// </summary>
        public TimeSpan TrialTime
        {
            get => _trialTime;
            set
            {
                _trialTime = value;
                RaisePropertyChangedEvent("TrialTime");
            }
        }
    }
}
