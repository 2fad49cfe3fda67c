/*
 * Counts received and transmitted packets of one packet type on one connection. Setting the
 * counters raises nothing, so callers update both and then call RaiseUpdate to notify them
 * together.
 */
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using System;
using System.Xml.Serialization;
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class ProtocolPerConnectionModel : ObservableObject
    {
        public ProtocolPerConnectionModel(PacketType protocolType, Enum.Connection connection) : base(false)
        {
            ProtocolType = protocolType;
        }

        public PacketType ProtocolType { get; }

        public int RxCounter { get; set; }
        public int TxCounter { get; set; }        

        public void RaiseUpdate()
        {
            RaisePropertyChangedEvent(nameof(RxCounter));
            RaisePropertyChangedEvent(nameof(TxCounter));
        }
    }
}
