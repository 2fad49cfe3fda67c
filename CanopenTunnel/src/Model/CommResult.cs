/*
 * Immutable result of a communication call with a success flag, an integer value and an error
 * message. The int-only constructor marks success, and the parameterless one marks failure with
 * value 0 and an empty message.
 */
using VelbeFen.Communication;

namespace CanopenTunnel.Model
{
    public class CommResult
    {
        public bool Success { get; }
        public int Value { get; }

        public string ErrorMessage { get; }

        public CommResult(bool success, int value, string errorMessage)
        {
            Success = success;
            Value = value;
            ErrorMessage = errorMessage;
        }

        public CommResult(int value) : this(true, value, "No Error") { }

        public CommResult() : this(false, 0, string.Empty) { }

    }
}
