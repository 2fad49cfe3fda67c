/*
 * Wraps the outcome of reading a value of a struct type as a success flag, the value and a
 * message.
 */
namespace CanopenTunnel.Model
{
    public class CanPacketReadResult<T> where T: struct
    {
        public CanPacketReadResult(T value, bool success = true, string msg = "Success")
        {            
            Success = success;
            Value = value;
            Message = msg;
        }

        /// <summary>
        /// In this failure form Value stays at default(T), for example 0 for an int, so callers
        /// must check Success before using it.
        /// </summary>
        public CanPacketReadResult(string msg, bool success=false )
        {          
            Success = success;            
            Message = msg;
        }

        public bool Success { get; private set; }
        public T Value { get; private set; }
        public string Message { get; private set; }
    }
}
