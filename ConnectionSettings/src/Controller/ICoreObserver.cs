using System.Collections.Generic;

namespace ConnectionSettings.Controller {
    /// <summary>
    /// Notifies the observer when the search or the configuration has been finished.
    /// </summary>
    interface ICoreObserver {
        /// <summary>
        /// Called on the thread that ran StartSearch, after the socket cleanup.
        /// </summary>
        void finishedSearching(List<UdpResponse> macs);
        /// <summary>
        /// configsyntaxerror is true when an answer came but did not echo the request.
        /// </summary>
        void finishedConfig(bool success, bool configsyntaxerror);
    }
}
