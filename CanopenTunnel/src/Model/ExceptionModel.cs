/*
 * Holds a single exception counter that starts at zero.
 */
using WpfHelper;

namespace CanopenTunnel.Model
{
    public class ExceptionModel
    {
        public int ExceptionCounter { get; set; }

        public ExceptionModel()
        {
            ExceptionCounter = 0;
        }
    }
}
