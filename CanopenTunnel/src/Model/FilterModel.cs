/*
 * Exposes, for nine protocols, a forwarding switch for each of two connections, stored on one
 * ProtocolModel per protocol. It also mirrors those switches into two dictionaries keyed by
 * PacketType. The bool properties read and write the ProtocolModel flags directly. Each dictionary
 * holds bool copies taken at construction, which are overwritten by lambdas registered through
 * AddChainedAction for each model and forwarding property name. The constructor creates the
 * dictionaries before filling them, fills every key once, and then registers those lambdas.
 */
using CanopenTunnel.Model.Enum;
using System.Collections.Generic;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class FilterModel : ObservableObject
    {
        #region Private members
        /// <summary>
        /// Both forwarding flags of a protocol live on the same instance, one flag per connection.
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
        #endregion

        /// <summary>
        /// All nine parameters share one type, and their order (lss fifth) differs from the order
        /// of the fields and dictionary lines. A swapped argument therefore compiles and silently
        /// crosses the flags of two protocols.
        /// </summary>
        public FilterModel(ProtocolModel pdo, ProtocolModel sdoCs, ProtocolModel sdoSc, ProtocolModel nmt, ProtocolModel lss, ProtocolModel emcy, ProtocolModel ec, ProtocolModel srdo, ProtocolModel ncp)
        {
            // Created before anything else, because the Add calls and the registered lambdas below
            // write into them. Without this, those writes would throw on a null dictionary.
            PrimaryConnectionForwardingByPacketType = new Dictionary<PacketType, bool>();
            SecondaryConnectionForwardingByPacketType = new Dictionary<PacketType, bool>();

            _pdoModel = pdo;
            _sdoCsModel = sdoCs;
            _sdoScModel = sdoSc;
            _nmtModel = nmt;
            _emcyModel = emcy;
            _srdoModel = srdo;
            _ncpModel = ncp;
            _ecModel = ec;
            _lssModel = lss;

            // Each Add stores the bool as it reads at this moment, a copy rather than a link to
            // the model. Add throws on a duplicate key, so each PacketType appears exactly once
            // per dictionary. For example, if the PDO model's primary flag is false now, the PDO
            // entry stays false until the lambda registered for PDO below runs.
            PrimaryConnectionForwardingByPacketType.Add(PacketType.PDO, PrimaryConnectionPDOForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.SDOcs, PrimaryConnectionSDOCsForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.SDOsc, PrimaryConnectionSDOScForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.NMT, PrimaryConnectionNMTForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.EMCY, PrimaryConnectionEMCYForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.SRDO, PrimaryConnectionSRDOForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.NCP, PrimaryConnectionNCPForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.EC, PrimaryConnectionECForwarding);
            PrimaryConnectionForwardingByPacketType.Add(PacketType.LSS, PrimaryConnectionLSSForwarding);

            SecondaryConnectionForwardingByPacketType.Add(PacketType.PDO, SecondaryConnectionPDOForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.SDOcs, SecondaryConnectionSDOCsForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.SDOsc, SecondaryConnectionSDOScForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.NMT, SecondaryConnectionNMTForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.EMCY, SecondaryConnectionEMCYForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.SRDO, SecondaryConnectionSRDOForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.NCP, SecondaryConnectionNCPForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.EC, SecondaryConnectionECForwarding);
            SecondaryConnectionForwardingByPacketType.Add(PacketType.LSS, SecondaryConnectionLSSForwarding);

            // Each registration pairs a ProtocolModel and a property name with a lambda. The
            // lambda reads the flag back through this class's property and assigns it through the
            // dictionary indexer, which overwrites the entry, or adds it if the entry were
            // missing. The names are string literals, so they do not follow a rename of the
            // ProtocolModel property.
            AddChainedAction(_pdoModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.PDO] = PrimaryConnectionPDOForwarding; });
            AddChainedAction(_sdoCsModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.SDOcs] = PrimaryConnectionSDOCsForwarding; });
            AddChainedAction(_sdoScModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.SDOsc] = PrimaryConnectionSDOScForwarding; });
            AddChainedAction(_nmtModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.NMT] = PrimaryConnectionNMTForwarding; });
            AddChainedAction(_emcyModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.EMCY] = PrimaryConnectionEMCYForwarding; });
            AddChainedAction(_srdoModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.SRDO] = PrimaryConnectionSRDOForwarding; });
            AddChainedAction(_ncpModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.NCP] = PrimaryConnectionNCPForwarding; });
            AddChainedAction(_ecModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.EC] = PrimaryConnectionECForwarding; });
            AddChainedAction(_lssModel, "PrimaryConnectionProtocolForwardingActive", () => { PrimaryConnectionForwardingByPacketType[PacketType.LSS] = PrimaryConnectionLSSForwarding; });

            // Secondary registrations use the other property name on the same instances. Each
            // lambda writes only its own dictionary, so refreshing one connection's entry leaves
            // the other dictionary as it was.
            AddChainedAction(_pdoModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.PDO] = SecondaryConnectionPDOForwarding; });
            AddChainedAction(_sdoCsModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.SDOcs] = SecondaryConnectionSDOCsForwarding; });
            AddChainedAction(_sdoScModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.SDOsc] = SecondaryConnectionSDOScForwarding; });
            AddChainedAction(_nmtModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.NMT] = SecondaryConnectionNMTForwarding; });
            AddChainedAction(_emcyModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.EMCY] = SecondaryConnectionEMCYForwarding; });
            AddChainedAction(_srdoModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.SRDO] = SecondaryConnectionSRDOForwarding; });
            AddChainedAction(_ncpModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.NCP] = SecondaryConnectionNCPForwarding; });
            AddChainedAction(_ecModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.EC] = SecondaryConnectionECForwarding; });
            AddChainedAction(_lssModel, "SecondaryConnectionProtocolForwardingActive", () => { SecondaryConnectionForwardingByPacketType[PacketType.LSS] = SecondaryConnectionLSSForwarding; });

        }

        #region Primary Connection

        /// <summary>
        /// Writing here sets only the ProtocolModel flag. The matching entry in
        /// PrimaryConnectionForwardingByPacketType changes only when the lambda registered for this
        /// model and name runs.
        /// </summary>
        public bool PrimaryConnectionPDOForwarding
        { 
            get => _pdoModel.PrimaryConnectionProtocolForwardingActive;

            set => _pdoModel.PrimaryConnectionProtocolForwardingActive = value;
        }
        public bool PrimaryConnectionSDOCsForwarding 
        {
            get => _sdoCsModel.PrimaryConnectionProtocolForwardingActive;

            set => _sdoCsModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionSDOScForwarding
        {
            get => _sdoScModel.PrimaryConnectionProtocolForwardingActive;

            set => _sdoScModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionNMTForwarding
        {
            get => _nmtModel.PrimaryConnectionProtocolForwardingActive;

            set => _nmtModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionEMCYForwarding
        {
            get => _emcyModel.PrimaryConnectionProtocolForwardingActive;

            set => _emcyModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionSRDOForwarding
        {
            get => _srdoModel.PrimaryConnectionProtocolForwardingActive;

            set => _srdoModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionNCPForwarding
        {
            get => _ncpModel.PrimaryConnectionProtocolForwardingActive;

            set => _ncpModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionECForwarding
        {
            get => _ecModel.PrimaryConnectionProtocolForwardingActive;

            set => _ecModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        public bool PrimaryConnectionLSSForwarding
        {
            get => _lssModel.PrimaryConnectionProtocolForwardingActive;

            set => _lssModel.PrimaryConnectionProtocolForwardingActive = value;
        }

        #endregion

        #region Secondary Connection

        /// <summary>
        /// Secondary switches follow the same pattern. They read and write
        /// SecondaryConnectionProtocolForwardingActive on the same nine models the primary switches
        /// use.
        /// </summary>
        public bool SecondaryConnectionPDOForwarding
        {
            get => _pdoModel.SecondaryConnectionProtocolForwardingActive;

            set => _pdoModel.SecondaryConnectionProtocolForwardingActive = value;
        }
        public bool SecondaryConnectionSDOCsForwarding
        {
            get => _sdoCsModel.SecondaryConnectionProtocolForwardingActive;

            set => _sdoCsModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionSDOScForwarding
        {
            get => _sdoScModel.SecondaryConnectionProtocolForwardingActive;

            set => _sdoScModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionNMTForwarding
        {
            get => _nmtModel.SecondaryConnectionProtocolForwardingActive;

            set => _nmtModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionEMCYForwarding
        {
            get => _emcyModel.SecondaryConnectionProtocolForwardingActive;

            set => _emcyModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionSRDOForwarding
        {
            get => _srdoModel.SecondaryConnectionProtocolForwardingActive;

            set => _srdoModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionNCPForwarding
        {
            get => _ncpModel.SecondaryConnectionProtocolForwardingActive;

            set => _ncpModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionECForwarding
        {
            get => _ecModel.SecondaryConnectionProtocolForwardingActive;

            set => _ecModel.SecondaryConnectionProtocolForwardingActive = value;
        }

        public bool SecondaryConnectionLSSForwarding
        {
            get => _lssModel.SecondaryConnectionProtocolForwardingActive;

            set => _lssModel.SecondaryConnectionProtocolForwardingActive = value;
        }
        #endregion

        /// <summary>
        /// The properties are get-only, but the dictionaries stay mutable. Changing an entry from
        /// outside does not write back to any ProtocolModel, and the next run of that entry's
        /// registered lambda overwrites it.
        /// </summary>
        public Dictionary<PacketType, bool> PrimaryConnectionForwardingByPacketType { get; }
        public Dictionary<PacketType, bool> SecondaryConnectionForwardingByPacketType { get; }
    }
}
