/*
 * Loads and saves the application settings as an XML file and, at startup, checks for the help
 * file and the native libraries and runtime the program needs. Construction runs a fixed sequence:
 * record the executable's folder, make sure the settings folder exists, then either write a new
 * settings file from the current in-memory values or read the existing one, then check help and
 * libraries. Reading deserializes into MainModel's serializable model and copies its values into
 * the live filter and settings models. Saving copies the live values back before serializing, so
 * both mappings must stay in step. Failures are logged through Serilog rather than thrown.
 */
using CanopenTunnel.Model;
using CanopenTunnel.Model.Serializable;
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Diagnostics;


namespace CanopenTunnel.Controller
{
    public class SettingsController
    {
        /// <summary>
        /// Shared model that this controller both reads from and writes into; settings paths, file
        /// names and flags live on its SettingsModel.
        /// </summary>
        private MainModel _mainModel;
        /// <summary>
        /// Receives copies of the connection values only when GetNewestConnSettings runs, so it
        /// keeps the last copied state until the next call.
        /// </summary>
        private ActiveConnSettingsSnapshot activeConnSettingsSnapshot;
        private ConnectionSettingsModel connectionSettingsModel;

        /// <summary>
        /// Full path of the settings file, set in CheckSettingsFile; LoadXMLSettings and
        /// SaveXMLSettings depend on it being set first.
        /// </summary>
        private string _settingsFilepath;

        public SettingsController(MainModel mainModel,
                                ActiveConnSettingsSnapshot activeConnSettingsSnapshot,
                                ConnectionSettingsModel connectionSettingsModel)
        {
            _mainModel = mainModel;
            this.activeConnSettingsSnapshot = activeConnSettingsSnapshot;
            this.connectionSettingsModel = connectionSettingsModel;

            // The order matters: the executable's folder must be known before CheckLibraries looks
            // for a library there, and the settings folder must exist before the settings file can
            // be created in it.
            getExecutingPath();
            CheckSettingsPath();
            CheckSettingsFile();
            CheckHelp();
            CheckLibraries();
        }

        private void getExecutingPath()
        {
            _mainModel.SettingsModel.ExecutingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void CheckSettingsPath()
        {
            if (!Directory.Exists(_mainModel.SettingsModel.SettingsDirectory))
            {
                Directory.CreateDirectory(_mainModel.SettingsModel.SettingsDirectory);
            }
        }

        private void CheckSettingsFile()
        {
            // File.Create opens a handle that stays open until it is closed, so the file is closed
            // at once to leave it free for the StreamWriter used by SaveXMLSettings.
            _settingsFilepath = Path.Combine(_mainModel.SettingsModel.SettingsDirectory, _mainModel.SettingsModel.SettingsFileName);

            if (!File.Exists(_settingsFilepath))
            {
                File.Create(_settingsFilepath).Close();

                // A new file is filled from the values already held in memory, which at this point
                // are whatever the models were built with.
                SaveXMLSettings();
            }
            else
            {
                LoadXMLSettings();
            }
        }

        /// <summary>
        /// Event handler that reloads from disk, so any live filter or settings values not saved
        /// yet are overwritten by the file's contents.
        /// </summary>
        public void OnApplicationSettingsApplied(object sender, EventArgs e)
        {
            LoadXMLSettings();
        }

        public void LoadXMLSettings()
        {
            // Exceptions are logged and swallowed. If deserialization fails, the previous
            // serializable model stays in place and ReadAftermath is skipped, so the live values
            // stay unchanged too.
            try
            {
                ReadXMLSettings();
                ReadAftermath();
            }
            catch (Exception e)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController.LoadXMLSettings", e));
            }
        }

        private void ReadXMLSettings()
        {
            using StreamReader reader = new StreamReader(_settingsFilepath, System.Text.Encoding.UTF8);
            XmlSerializer sReader = new XmlSerializer(typeof(SerializableSettingsModel));
            // Replaces the whole serializable model object on MainModel, so other code holding the
            // old instance does not see the loaded values.
            _mainModel.SerializableSettingsModel = (SerializableSettingsModel)sReader.Deserialize(reader);
            reader.Close();
        }

        /// <summary>
        /// Copies each persisted forwarding flag for both connections, plus the general options,
        /// into the live models. It must run after ReadXMLSettings and mirror WritePreparation
        /// field for field, or a setting would be saved but never restored, or the other way round.
        /// </summary>
        private void ReadAftermath()
        {
            //primary connection forwarding
            _mainModel.FilterModel.PrimaryConnectionPDOForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionPDOForwarding;
            _mainModel.FilterModel.PrimaryConnectionSDOCsForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionSDOCsForwarding;
            _mainModel.FilterModel.PrimaryConnectionSDOScForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionSDOScForwarding;
            _mainModel.FilterModel.PrimaryConnectionNMTForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionNMTForwarding;
            _mainModel.FilterModel.PrimaryConnectionEMCYForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionEMCYForwarding;
            _mainModel.FilterModel.PrimaryConnectionSRDOForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionSRDOForwarding;
            _mainModel.FilterModel.PrimaryConnectionNCPForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionNCPForwarding;
            _mainModel.FilterModel.PrimaryConnectionECForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionECForwarding;
            _mainModel.FilterModel.PrimaryConnectionLSSForwarding = _mainModel.SerializableProtocolSettings.PrimaryConnectionLSSForwarding;

            //secondary connection forwarding
            _mainModel.FilterModel.SecondaryConnectionPDOForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionPDOForwarding;
            _mainModel.FilterModel.SecondaryConnectionSDOCsForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionSDOCsForwarding;
            _mainModel.FilterModel.SecondaryConnectionSDOScForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionSDOScForwarding;
            _mainModel.FilterModel.SecondaryConnectionNMTForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionNMTForwarding;
            _mainModel.FilterModel.SecondaryConnectionEMCYForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionEMCYForwarding;
            _mainModel.FilterModel.SecondaryConnectionSRDOForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionSRDOForwarding;
            _mainModel.FilterModel.SecondaryConnectionNCPForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionNCPForwarding;
            _mainModel.FilterModel.SecondaryConnectionECForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionECForwarding;
            _mainModel.FilterModel.SecondaryConnectionLSSForwarding = _mainModel.SerializableProtocolSettings.SecondaryConnectionLSSForwarding;

            //other settings
            _mainModel.SettingsModel.AutoConnect = _mainModel.SerializableSettingsModel.AutoConnect;
            _mainModel.SettingsModel.StartMinimized = _mainModel.SerializableSettingsModel.StartMinimized;
            _mainModel.SettingsModel.ExcludeForceSensors = _mainModel.SerializableSettingsModel.ExcludeForceSensors;
            _mainModel.SettingsModel.EnablePdoThrottling = _mainModel.SerializableSettingsModel.EnablePdoThrottling;
            _mainModel.SettingsModel.DropForeignSdo = _mainModel.SerializableSettingsModel.DropForeignSdo;
        }

        /// <summary>
        /// Like loading, failures are logged and not rethrown, so a caller cannot tell from the
        /// return whether the file was written.
        /// </summary>
        public void SaveXMLSettings()
        {
            try
            {
                WritePreparation();
                WriteXMLSettings(_mainModel.SerializableSettingsModel);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController.SaveXMLSettings", e));
            }
        }

        private void WriteXMLSettings(SerializableSettingsModel data)
        {
            // This StreamWriter overload overwrites the whole file instead of appending.
            StreamWriter writer = new StreamWriter(_settingsFilepath);
            XmlSerializer sWriter = new XmlSerializer(typeof(SerializableSettingsModel));
            sWriter.Serialize(writer, data);
            writer.Close();
        }

        /// <summary>
        /// Reverse of ReadAftermath: pulls the live filter and settings values into the
        /// serializable models so that what is serialized matches what the user currently sees.
        /// </summary>
        private void WritePreparation()
        {
            //primary
            _mainModel.SerializableProtocolSettings.PrimaryConnectionPDOForwarding = _mainModel.FilterModel.PrimaryConnectionPDOForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionSDOCsForwarding = _mainModel.FilterModel.PrimaryConnectionSDOCsForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionSDOScForwarding = _mainModel.FilterModel.PrimaryConnectionSDOScForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionNMTForwarding = _mainModel.FilterModel.PrimaryConnectionNMTForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionEMCYForwarding = _mainModel.FilterModel.PrimaryConnectionEMCYForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionSRDOForwarding = _mainModel.FilterModel.PrimaryConnectionSRDOForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionNCPForwarding = _mainModel.FilterModel.PrimaryConnectionNCPForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionECForwarding = _mainModel.FilterModel.PrimaryConnectionECForwarding;
            _mainModel.SerializableProtocolSettings.PrimaryConnectionLSSForwarding = _mainModel.FilterModel.PrimaryConnectionLSSForwarding;

            //secondary
            _mainModel.SerializableProtocolSettings.SecondaryConnectionPDOForwarding = _mainModel.FilterModel.SecondaryConnectionPDOForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionSDOCsForwarding = _mainModel.FilterModel.SecondaryConnectionSDOCsForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionSDOScForwarding = _mainModel.FilterModel.SecondaryConnectionSDOScForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionNMTForwarding = _mainModel.FilterModel.SecondaryConnectionNMTForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionEMCYForwarding = _mainModel.FilterModel.SecondaryConnectionEMCYForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionSRDOForwarding = _mainModel.FilterModel.SecondaryConnectionSRDOForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionNCPForwarding = _mainModel.FilterModel.SecondaryConnectionNCPForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionECForwarding = _mainModel.FilterModel.SecondaryConnectionECForwarding;
            _mainModel.SerializableProtocolSettings.SecondaryConnectionLSSForwarding = _mainModel.FilterModel.SecondaryConnectionLSSForwarding;

            _mainModel.SerializableSettingsModel.AutoConnect = _mainModel.SettingsModel.AutoConnect;
            _mainModel.SerializableSettingsModel.StartMinimized = _mainModel.SettingsModel.StartMinimized;
            _mainModel.SerializableSettingsModel.ExcludeForceSensors = _mainModel.SettingsModel.ExcludeForceSensors;
            _mainModel.SerializableSettingsModel.EnablePdoThrottling = _mainModel.SettingsModel.EnablePdoThrottling;
            _mainModel.SerializableSettingsModel.DropForeignSdo = _mainModel.SettingsModel.DropForeignSdo;
        }

        private void CheckHelpPath()
        {
            if (!Directory.Exists(_mainModel.SettingsModel.HelpDirectory))
            {
                Directory.CreateDirectory(_mainModel.SettingsModel.HelpDirectory);
            }
        }

        /// <summary>
        /// Only sets the HelpAvailable flag; nothing is opened or read here.
        /// </summary>
        private void CheckHelpFile()
        {
            string helpFilepath = Path.Combine(_mainModel.SettingsModel.HelpDirectory, _mainModel.SettingsModel.HelpFileName);

            _mainModel.SettingsModel.HelpAvailable = File.Exists(helpFilepath);
        }

        /// <summary>
        /// Public so the help state can be checked again after startup; the directory is created if
        /// missing, so a later check only depends on the file.
        /// </summary>
        public void CheckHelp()
        {
            CheckHelpPath();
            CheckHelpFile();
        }

        public void OpenHelp()
        {
            // Checking again first means a help file added or removed after startup is picked up.
            CheckHelp();

            if (_mainModel.SettingsModel.HelpAvailable == true)
            {
                // UseShellExecute lets the operating system open the file with its associated
                // program; exceptions from Process.Start are not caught here.
                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(_mainModel.SettingsModel.HelpDirectory, _mainModel.SettingsModel.HelpFileName),
                    UseShellExecute = true
                });
            }
        }

        /// <summary>
        /// Copies the current primary and secondary addresses and ports and the NodeRemap value
        /// into the snapshot, decoupling the active connection from later edits to the settings
        /// model.
        /// </summary>
        public void GetNewestConnSettings()
        {
            activeConnSettingsSnapshot.PrimaryIP = connectionSettingsModel.PrimaryIP;
            activeConnSettingsSnapshot.PrimaryPort = connectionSettingsModel.PrimaryPort;
            activeConnSettingsSnapshot.SecondaryIP = connectionSettingsModel.SecondaryIP;
            activeConnSettingsSnapshot.SecondaryPort = connectionSettingsModel.SecondaryPort;
            activeConnSettingsSnapshot.NodeRemap = connectionSettingsModel.NodeRemap;
        }

        /// <summary>
        /// All three checks run in full before the results are combined, so each missing item logs
        /// its own error; the messages returned are not kept, and only the combined flag is stored.
        /// </summary>
        private void CheckLibraries()
        {
            //ConnectionSettings
            (bool connectionLibAvailable, string connectionMsg) cRes = VerifyConnectionSettingsLibrary();

            //VCPP Redistributable
            (bool vcppRedistAvailable, string vcppMsg) vRes = VerifyRedistributable();

            //License CtLcLicCk
            (bool licenseLibAvailable, string licMsg) lRes = VerifyLicenseLibrary();

            // True if any of the three checks failed, for example a present library and license
            // but a redistributable with version 14.19 gives true.
            _mainModel.SettingsModel.MissingLibraries = !cRes.connectionLibAvailable || !vRes.vcppRedistAvailable || !lRes.licenseLibAvailable;
        }

        /// <summary>
        /// Only checks that the file exists next to the executable; it is not loaded or validated.
        /// </summary>
        private (bool connectionLibAvailable, string msg) VerifyConnectionSettingsLibrary()
        {
            string filePath = Path.Combine(_mainModel.SettingsModel.ExecutingPath, _mainModel.SettingsModel.ConnectionSettingsLibraryFileName);

            if (!File.Exists(filePath))
            {
                string msg = "Connection Settings Library not available!";

                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));

                return (false, msg);
            }

            return (true, string.Empty);
        }

        private (bool licenseLibAvailable, string msg) VerifyLicenseLibrary()
        {
            try
            {
                // Any exception from the license check, such as a failure to load its library, is
                // reported as the library being unavailable instead of stopping startup.
                return LicenseManager.VerifyLicenseLibrary();
            }
            catch
            {
                string msg = "CtLcLicCk Library not available!";
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));
                return (false, msg);
            }
        }

        //min. realistic Redistributable Versions: 14.20.xxxxx
        //non min. realistic Redistributable Versions: 14.19.xxxxx
        private (bool vcppRedistAvailable, string msg) VerifyRedistributable()
        {
            // Catches exceptions from reading the registry, so a failed lookup counts as a missing
            // redistributable instead of crashing the constructor.
            try
            {
                return isVcppRedistInstalled();
            }
            catch (Exception e)
            {
                string msg = "Faild checking for Visual C++  Redistributable! " + e.Message;
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));
                return (false, msg);
            }
        }

        private (bool vcppRedistAvailable, string msg) isVcppRedistInstalled()
        {
            // Only 64-bit systems pass; on a 32-bit system the registry is not read at all.
            if (!Environment.Is64BitOperatingSystem)
            {
                string msg = "Not a x64 System!";
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));
                return (false, msg);
            }

            (bool success, int major, int minor) res = getMsVcpp142Version();

            if (!res.success)
            {
                string msg = "Couldn't get MSVC++ v142 Version!";
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));
                return (false, msg);
            }

            // Major must be exactly 14 and minor at least 20: 14.29 passes, 14.19 fails, and 15.0
            // fails because the major differs.
            if ((res.major != 14) || (res.minor < 20))
            {
                string msg = "MSVC++ version not supported!";
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", msg));
                return (false, msg);
            }

            return (true, string.Empty);
        }

        private (bool success, int major, int minor) getMsVcpp142Version()
        {
            // Key is opened read-only and disposed when this method returns.
            using RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Installer\\Dependencies\\Microsoft.VS.VC_RuntimeAdditionalVSU_amd64,v14");
            // OpenSubKey returns null when the key does not exist, which is reported as not found
            // instead of throwing.
            if (key == null)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Registry Key 'SOFTWARE\\Classes\\Installer\\Dependencies\\Microsoft.VS.VC_RuntimeAdditionalVSU_amd64,v14' not found!"));
                return (false, 0, 0);
            }

            object displayName = key.GetValue("DisplayName");
            if (displayName == null)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Registry Key Value 'DisplayName' not found!"));
                return (false, 0, 0);
            }

            string sdisplayName = displayName.ToString();
            Regex dnregex = new Regex(@"^Microsoft Visual C\+\+ (2019|2022) X64 Additional Runtime");//Microsoft Visual C++ 2019 X64 Additional Runtime - 14.%VSUMajor%.%VSUMinor%.%RBLD%
            // The pattern is anchored at the start only, so any suffix after the fixed prefix,
            // such as the version text, is allowed.
            Match dnmatch = dnregex.Match(sdisplayName);
            if (!dnmatch.Success)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Registry Key Value 'DisplayName' not supported: " + sdisplayName));
                return (false, 0, 0);
            }

            object version = key.GetValue("Version");
            if (version == null)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Registry Key Value 'Version' not found!"));
                return (false, 0, 0);
            }

            string sversion = version.ToString();
            // Each group uses * and may match zero digits, so a value such as "..1" matches with
            // empty groups and is then caught by the TryParse checks below. For "14.29.30133" the
            // groups are "14" and "29"; text after the third number is ignored.
            Regex vregex = new Regex(@"^([0-9]*)\.([0-9]*)\.[0-9]*");
            dnmatch = vregex.Match(sversion);
            if (!dnmatch.Success)
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Registry Key Value 'Version' not supported: " + sversion));
                return (false, 0, 0);
            }

            string mj = dnmatch.Groups[1].Value;
            int major;
            // TryParse also fails on digit strings too large for an int, which returns a failure
            // instead of an overflow.
            if (!Int32.TryParse(mj, out major))
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Couldn't parse Major Version: " + mj));
                return (false, 0, 0);
            }

            string mn = dnmatch.Groups[2].Value;
            int minor;
            if (!Int32.TryParse(mn, out minor))
            {
                Serilog.Log.Error(LogManager.BuildLogMessage("SettingsController", "Couldn't parse Minor Version: " + mn));
                return (false, 0, 0);
            }

            return (true, major, minor);
        }
    }
}
