using System.Windows.Documents;
using WpfHelper;

namespace CanopenTunnel.View.Helpers
{
    /// <summary>
    /// Hyperlink abgeleitet für Command-Ausführung
    /// </summary>
    public class HyperlinkWithCommand : Hyperlink
    {
        /// <summary>
        /// Command bei Klick ausführen
        /// </summary>
        protected override void OnClick()
        {
            // The base OnClick is not called, so no Click event or navigation happens, and
            // CommandParameter is ignored.
            Command.Execute(null);
        }
    }
}
