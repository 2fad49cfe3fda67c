/*
 * Event data pairing an error message with its connection model; the constructor sets both, and
 * outside code can only read them.
 */
using System;

namespace CanopenTunnel.Model.Util
{
    public class BadPingEventArgs : EventArgs
    {
        public BadPingEventArgs(string errorMsg, ConnectionModel connModel)
        {
            ErrorMsg = errorMsg;
            ConnModel = connModel;
        }


        public string ErrorMsg { get; private set; }

        public ConnectionModel ConnModel { get; private set; }

    }
}
