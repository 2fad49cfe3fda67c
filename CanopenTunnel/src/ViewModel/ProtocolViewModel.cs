/*
 * Exposes one ProtocolModel to WPF bindings as read-only properties. It passes through the name,
 * description and forwarding flags, and formats the four packet counters as text. The constructor
 * chains each changing model property to a view-model property, so a change notification on the
 * model is raised again under the name the view binds to.
 */
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using System.CodeDom;
using WpfHelper;

namespace CanopenTunnel.ViewModel {
    public class ProtocolViewModel : ObservableObject {
        #region Fields

        private ProtocolModel _protocolModel;
        #endregion Fields

        #region Constructor

        public ProtocolViewModel(ProtocolModel protocolModel) : base(false) {
            _protocolModel = protocolModel;

            // The first name is the model property and the second is the property raised on this
            // class; they can differ, e.g. PrimaryConnectionProtocolForwardingActive feeds
            // IsPrimaryConnectionProtocolActive.
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.PrimaryConnectionProtocolForwardingActive), nameof(IsPrimaryConnectionProtocolActive));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.SecondaryConnectionProtocolForwardingActive), nameof(IsSecondaryConnectionProtocolActive));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.IsProtocolTransmitting), nameof(IsProtocolTransmitting));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.PrimaryRxCounter), nameof(PrimaryRxCounter));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.SecondaryRxCounter), nameof(SecondaryRxCounter));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.PrimaryTxCounter), nameof(PrimaryTxCounter));
            AddChainedProperty(_protocolModel, nameof(ProtocolModel.SecondaryTxCounter), nameof(SecondaryTxCounter));
        }

        #endregion Constructor

        #region Public properties

        public string ProtocolName {
            get { return _protocolModel.ProtocolName; }
        }

        public string ProtocolDescription {
            get { return _protocolModel.ProtocolDescription; }
        }

        public bool IsPrimaryConnectionProtocolActive {
            get { return _protocolModel.PrimaryConnectionProtocolForwardingActive; }
        }

        public bool IsSecondaryConnectionProtocolActive {
            get { return _protocolModel.SecondaryConnectionProtocolForwardingActive; }
        }

        public bool IsProtocolTransmitting {
            get { return _protocolModel.IsProtocolTransmitting; }
        }

        /// <summary>
        /// "D10" pads the count with leading zeros to ten digits, e.g. 42 becomes "0000000042";
        /// larger values keep all their digits.
        /// </summary>
        public string PrimaryRxCounter {
            get { return _protocolModel.PrimaryRxCounter.ToString("D10"); }
        }
        public string SecondaryRxCounter {
            get { return _protocolModel.SecondaryRxCounter.ToString("D10"); }
        }
        public string PrimaryTxCounter {
            get { return _protocolModel.PrimaryTxCounter.ToString("D10"); }
        }
        public string SecondaryTxCounter {
            get { return _protocolModel.SecondaryTxCounter.ToString("D10"); }
        }

        /// <summary>
        /// ProtocolName, ProtocolDescription, Rx and Tx are not chained in the constructor, so a
        /// model change to them raises nothing here.
        /// </summary>
        public string RxDescription {
            get { return _protocolModel.Rx; }
        }

        public string TxDescription {
            get { return _protocolModel.Tx; }
        }

        #endregion Public properties

    }

}
