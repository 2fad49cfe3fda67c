/*
 * Exercises LicenseManager's licence request, import and check for the tunnel's primary
 * connection. It uses LcLicense files written and read with XmlSerializer. Each Tunnel starts with
 * its Settings and License folders deleted, so no earlier licence is present.
 */
using CanopenTunnel.Controller;
using CanopenTunnel.Model.Serializable;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tests.Support;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Licence request, import and check of the tunnel.
    /// </summary>
    public class LicenseTests
    {
        /// <summary>
        /// Upper-case hex; the request test shows that a lower-case UID is refused.
        /// </summary>
        private const string Mac = "0011223344AB";
        private const string Uid = "00000000000000000ABC";

        /// <summary>
        /// The folder is created first because StreamWriter needs it to exist.
        /// </summary>
        private static void WriteLicense(string path, LcLicense license)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var writer = new StreamWriter(path);
            new XmlSerializer(typeof(LcLicense)).Serialize(writer, license);
        }

        [Fact]
        public void RequestIsWrittenOnlyForAValidMacAndUid()
        {
            using var tunnel = new Tunnel();
            tunnel.Primary.MacAddr = Mac;
            tunnel.Primary.LicUid = Uid;
            tunnel.Primary.SerialNumber = 4711;

            // Item1 reports success; on success Item2 is the path of the written request file, and
            // on refusal it is a message.
            var written = LicenseManager.CreateLcLicenseRequest(tunnel.Primary);

            Assert.True(written.Item1);
            using (var reader = new StreamReader(written.Item2))
            {
                var request = (LcLicense)new XmlSerializer(typeof(LcLicense)).Deserialize(reader);
                // The request carries the serial number as text and leaves the licence field
                // empty.
                Assert.Equal((Mac, "4711", Uid, ""), (request.Mac, request.Sn, request.Uid, request.Lic));
            }

            // Only the letter case of the UID changes, and that alone makes the request refused
            // with a message naming the UID.
            tunnel.Primary.LicUid = "00000000000000000abc";
            var refused = LicenseManager.CreateLcLicenseRequest(tunnel.Primary);
            Assert.False(refused.Item1);
            Assert.Contains("UID", refused.Item2);
        }

        [Fact]
        public void ImportTakesValidFilesAndTheCheckStillRefusesTheLicense()
        {
            using var tunnel = new Tunnel();
            tunnel.Primary.MacAddr = Mac;
            tunnel.Primary.LicUid = Uid;
            // Without any licence file, the first item is true and the message reads No License.
            Assert.Equal((true, false, "No License"), LicenseManager.CheckTunnelLicense(tunnel.Primary));

            // Three import candidates: one matching the tunnel's MAC and UID, one for another MAC
            // with a short licence, and one that is not well-formed XML.
            WriteLicense(Path.Combine(LicenseManager.ImportDirectory, "good.xml"), new LcLicense(Mac, "1", Uid, "0123456789ABCDEF0123"));
            WriteLicense(Path.Combine(LicenseManager.ImportDirectory, "bad.xml"), new LcLicense("0011223344AC", "1", Uid, "short"));
            File.WriteAllText(Path.Combine(LicenseManager.ImportDirectory, "broken.xml"), "<LcLicense>");
            tunnel.ViewModel.MainController.ImportLcLicense();

            // Only the matching file is taken into LicenseDirectory, named after its MAC; the
            // other two stay in the import folder.
            Assert.True(File.Exists(Path.Combine(LicenseManager.LicenseDirectory, Mac + ".xml")));
            Assert.False(File.Exists(Path.Combine(LicenseManager.LicenseDirectory, "0011223344AC.xml")));
            Assert.Equal(new[] { "bad.xml", "broken.xml" }, Directory.GetFiles(LicenseManager.ImportDirectory).Select(Path.GetFileName).OrderBy(name => name));
            // An imported file still fails the check; only the message changes to License Invalid.
            Assert.Equal((true, false, "License Invalid"), LicenseManager.CheckTunnelLicense(tunnel.Primary));

            tunnel.Primary.LicUid = string.Empty;
            // With an empty UID, the first item turns false.
            Assert.False(LicenseManager.CheckTunnelLicense(tunnel.Primary).Item1);
        }
    }
}
