// Stand-in for the maker's licence-check library (CtLcLicCk). The real library cannot be had;
// this stand-in refuses every licence, so the tunnel runs as a trial.
namespace CtLcLicCk
{
    /// <summary>
    /// Verifies a gateway's tunnel licence.
    /// </summary>
    public static class LcLicenseCheck
    {
        /// <summary>
        /// Whether key licenses the tunnel on the gateway with this MAC and licence UID; the
        /// stand-in always answers false.
        /// </summary>
        public static bool Verify(string mac, string uid, string key)
        {
            return false;
        }
    }
}
