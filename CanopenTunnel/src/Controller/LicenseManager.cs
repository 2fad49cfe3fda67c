using CanopenTunnel.Model;
using CanopenTunnel.Model.Serializable;
using CanopenTunnel.Model.Util;
using CtLcLicCk;
using Serilog;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CanopenTunnel.Controller
{
    /// <summary>
    /// The gateways' tunnel licences: request files for the licence issuer, import of the issued
    /// licence files, and the check of a gateway's stored licence by the CtLcLicCk library. All
    /// files are LcLicense XML files in the License folder beside the program.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Stored licences, one file per gateway named after its MAC address.
        /// </summary>
        public static string LicenseDirectory => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "License");

        /// <summary>
        /// Where licence request files are written.
        /// </summary>
        public static string RequestDirectory => Path.Combine(LicenseDirectory, "Request");

        /// <summary>
        /// Where issued licence files are put for import.
        /// </summary>
        public static string ImportDirectory => Path.Combine(LicenseDirectory, "Import");

        /// <summary>
        /// Writes a licence request (MAC, serial number, licence UID) for the gateway of connModel.
        /// Returns false and the reason when its MAC or UID was not read correctly.
        /// </summary>
        public static (bool, string) CreateLcLicenseRequest(ConnectionModel connModel)
        {
            string mac = connModel.MacAddr ?? string.Empty;
            string uid = connModel.LicUid ?? string.Empty;
            if (!StringUtils.ValidateMac(mac))
            {
                return (false, "Invalid MAC address '" + mac + "'");
            }
            if (!StringUtils.ValidateUid(uid))
            {
                return (false, "Invalid License UID '" + uid + "'");
            }
            try
            {
                Directory.CreateDirectory(RequestDirectory);
                string path = Path.Combine(RequestDirectory, "LcLicenseRequest_" + mac + ".xml");
                WriteLicense(path, new LcLicense(mac, connModel.SerialNumber.ToString(), uid));
                return (true, path);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Stores every valid licence file of the import folder under its MAC address and removes
        /// it from the folder; malformed files are logged and left where they are.
        /// </summary>
        public static void ImportLcLicense()
        {
            Directory.CreateDirectory(ImportDirectory);
            foreach (string file in Directory.GetFiles(ImportDirectory, "*.xml"))
            {
                try
                {
                    LcLicense license = ReadLicense(file);
                    if (!StringUtils.ValidateMac(license.Mac) || !StringUtils.ValidateUid(license.Uid) || !StringUtils.ValidateKey(license.Lic))
                    {
                        Log.Error(LogManager.BuildLogMessage("LicenseManager.ImportLcLicense", "Rejected " + file + ": invalid MAC, UID or license key"));
                        continue;
                    }
                    WriteLicense(StoredLicensePath(license.Mac), license);
                    File.Delete(file);
                    Log.Information(LogManager.BuildLogMessage("LicenseManager.ImportLcLicense", "Imported license of " + license.Mac));
                }
                catch (Exception e)
                {
                    Log.Error(LogManager.BuildLogMessage("LicenseManager.ImportLcLicense", "Rejected " + file, e));
                }
            }
        }

        /// <summary>
        /// Returns whether the gateway's identity was read, whether its stored licence is valid for
        /// the tunnel, and a message.
        /// </summary>
        public static (bool, bool, string) CheckTunnelLicense(ConnectionModel connModel)
        {
            string mac = connModel.MacAddr ?? string.Empty;
            string uid = connModel.LicUid ?? string.Empty;
            if (!StringUtils.ValidateMac(mac) || !StringUtils.ValidateUid(uid))
            {
                return (false, false, "License not readable");
            }
            string path = StoredLicensePath(mac);
            if (!File.Exists(path))
            {
                return (true, false, "No License");
            }
            try
            {
                LcLicense license = ReadLicense(path);
                bool valid = license.Uid == uid && LcLicenseCheck.Verify(mac, uid, license.Lic);
                return (true, valid, valid ? "License Valid" : "License Invalid");
            }
            catch (Exception e)
            {
                return (true, false, e.Message);
            }
        }

        /// <summary>
        /// Returns whether the licence-check library can be used; referring to its type throws
        /// when the library cannot be loaded.
        /// </summary>
        public static (bool, string) VerifyLicenseLibrary()
        {
            return (typeof(LcLicenseCheck).Assembly != null, string.Empty);
        }

        private static string StoredLicensePath(string mac)
        {
            return Path.Combine(LicenseDirectory, mac + ".xml");
        }

        private static LcLicense ReadLicense(string path)
        {
            using (var reader = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                return (LcLicense)new XmlSerializer(typeof(LcLicense)).Deserialize(reader);
            }
        }

        private static void WriteLicense(string path, LcLicense license)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(LcLicense)).Serialize(writer, license);
            }
        }
    }
}
