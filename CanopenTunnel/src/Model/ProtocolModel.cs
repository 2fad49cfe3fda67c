/*
 * Backs one protocol row in the UI for a single packet type. It holds the forwarding switches for
 * the primary and the secondary connection and a transmitting flag. It also shows the Rx and Tx
 * counters of the two per-connection models it wraps. The constructor links each counter change on
 * those models to a notification of the matching property here, so a RaiseUpdate on a
 * per-connection model refreshes this row. The name and tooltip text come from EnumHelper applied
 * to ProtocolType.
 */
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class ProtocolModel : ObservableObject
    {
        private ProtocolPerConnectionModel _primaryConn;
        private ProtocolPerConnectionModel _secondaryConn;
        private PacketType _protocolType;

        private bool _primaryConnectionProtocolForwardingActive;
        private bool _secondaryConnectionProtocolForwardingActive;
        private bool _isProtocolTransmitting;

        /// <summary>
        /// Both per-connection models must be non-null, because the counter properties dereference
        /// them on every read.
        /// </summary>
        public ProtocolModel(PacketType protocolType, ProtocolPerConnectionModel primary, ProtocolPerConnectionModel secondary) : base(false)
        {
            _protocolType = protocolType;
            _primaryConn = primary;
            _secondaryConn = secondary;

            _primaryConnectionProtocolForwardingActive = false;
            _secondaryConnectionProtocolForwardingActive = false;
            _isProtocolTransmitting = false;

            // The per-connection counter setters raise nothing themselves, so these actions fire
            // only when that model calls RaiseUpdate.
            AddChainedAction(_primaryConn, nameof(ProtocolPerConnectionModel.RxCounter), () => { RaisePropertyChangedEvent(nameof(PrimaryRxCounter)); });
            AddChainedAction(_primaryConn, nameof(ProtocolPerConnectionModel.TxCounter), () => { RaisePropertyChangedEvent(nameof(PrimaryTxCounter)); });

            AddChainedAction(_secondaryConn, nameof(ProtocolPerConnectionModel.RxCounter), () => { RaisePropertyChangedEvent(nameof(SecondaryRxCounter)); });
            AddChainedAction(_secondaryConn, nameof(ProtocolPerConnectionModel.TxCounter), () => { RaisePropertyChangedEvent(nameof(SecondaryTxCounter)); });
        }

        public string ProtocolName
        {
            get
            {
                return EnumHelper.GetDescription(ProtocolType);
            }
        }
        public string ProtocolDescription
        {
            get
            {
                return EnumHelper.GetToolTipDescription(ProtocolType);
            }
        }

        public PacketType ProtocolType { get { return _protocolType; } }

        public bool PrimaryConnectionProtocolForwardingActive
        {
            get
            {
                return _primaryConnectionProtocolForwardingActive;
            }
            set
            {
                _primaryConnectionProtocolForwardingActive = value;
                RaisePropertyChangedEvent(nameof(PrimaryConnectionProtocolForwardingActive));
            }
        }

        public bool SecondaryConnectionProtocolForwardingActive
        {
            get
            {
                return _secondaryConnectionProtocolForwardingActive;
            }
            set
            {
                _secondaryConnectionProtocolForwardingActive = value;
                RaisePropertyChangedEvent(nameof(SecondaryConnectionProtocolForwardingActive));
            }
        }

        public bool IsProtocolTransmitting
        {
            get
            {
                return _isProtocolTransmitting;
            }
            set
            {
                _isProtocolTransmitting = value;
                RaisePropertyChangedEvent(nameof(IsProtocolTransmitting));
            }
        }

        /// <summary>
        /// Read live from the wrapped model on each access, with no copy kept here.
        /// </summary>
        public int PrimaryRxCounter
        {
            get { return _primaryConn.RxCounter; }
        }
        public int PrimaryTxCounter
        {
            get { return _primaryConn.TxCounter; }
        }
        public int SecondaryRxCounter
        {
            get { return _secondaryConn.RxCounter; }
        }
        public int SecondaryTxCounter
        {
            get { return _secondaryConn.TxCounter; }
        }

        //for UI binding only to make it more clear "Tx" is "Transmit to Gateway" and "Rx" is "Receive from Gateway"
        public string Tx { get { return "T🠊G {0}"; } }
        /// <summary>
        /// Format strings with a {0} placeholder for a counter, for example string.Format(Rx, 5)
        /// gives "T🠈G 5".
        /// </summary>
        public string Rx { get { return "T🠈G {0}"; } }
    }
}
