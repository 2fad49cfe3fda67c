using System.Text.RegularExpressions;

namespace CanopenTunnel.Model.Util
{
    /// <summary>
    /// These validators are case-sensitive and accept only uppercase hex digits with no separators.
    /// For example "0a1b" fails and "0A1B" passes the character check.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Validates a string against the pattern ^[0-9A-F]{20}$.
        /// </summary>
        /// <param name="license">String to validate.</param>
        /// <returns>Is the specified string ok.</returns>
        public static bool ValidateLicense(string license)
        {
            // The anchors require the whole string to be exactly 20 hex characters. A 21-character
            // string fails. A null input throws ArgumentNullException from Regex.Match.
            Regex hardwareRegex = new Regex(@"^[0-9A-F]{20}$");
            return hardwareRegex.Match(license).Success;
        }

        /// <summary>
        /// Validates a string against the pattern ^[0-9A-F]{20}$.
        /// </summary>
        /// <param name="uid">String to validate.</param>
        /// <returns>Is the specified string ok.</returns>
        public static bool ValidateUid(string uid) => ValidateLicense(uid);

        /// <summary>
        /// Validates a string against the pattern ^[0-9A-F]{20}$.
        /// </summary>
        /// <param name="key">String to validate.</param>
        /// <returns>Is the specified string ok.</returns>
        public static bool ValidateKey(string key) => ValidateLicense(key);

        /// <summary>
        /// Validates a string against the pattern ^[0-9A-F]{12}$.
        /// </summary>
        /// <param name="mac">String to validate.</param>
        /// <returns>Is the specified string ok.</returns>
        public static bool ValidateMac(string mac)
        {
            // This needs exactly 12 uppercase hex digits, so "00-1A-2B-3C-4D-5E" fails and
            // "001A2B3C4D5E" passes.
            Regex hardwareRegex = new Regex(@"^[0-9A-F]{12}$");
            return hardwareRegex.Match(mac).Success;
        }
    }
}
