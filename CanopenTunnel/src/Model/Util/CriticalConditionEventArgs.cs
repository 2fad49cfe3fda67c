/*
 * Event payload carrying an error message and the connection model it concerns; both values are
 * fixed once constructed.
 */
namespace CanopenTunnel.Model.Util
{
    public class CriticalConditionEventArgs : System.EventArgs
    {
        public CriticalConditionEventArgs(string errorMsg, ConnectionModel connModel)
        {
            ErrorMsg = errorMsg;
            ConnModel = connModel;
        }

        public string ErrorMsg { get; private set; }

        public ConnectionModel ConnModel { get; private set; }
    }
}
