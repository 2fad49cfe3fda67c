/*
 * Keeps a connection settings model and an XML settings file in step. The constructor records the
 * assembly's folder and creates the settings directory if it is absent. If the file does not
 * exist, it creates the file and writes the model's current values into it; otherwise it loads the
 * file into the model. Loading deserializes the XML into the model's
 * SerializableConnectionSettings object, then copies validated addresses, ports and NodeRemap into
 * the model's plain properties. Saving copies those properties back into that object and
 * serializes it over the file, and read, parse and write failures are logged through Serilog
 * rather than thrown.
 */
using CanopenTunnel.Model;
using CanopenTunnel.Model.Serializable;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;

namespace CanopenTunnel.Controller
{
    public class ConnSettingsFileController
    {
        /// <summary>
        /// Shared with the caller: every load writes into it and every save reads from it, so other
        /// code sees loaded values without any return value.
        /// </summary>
        private ConnectionSettingsModel connectionSettingsModel;

        /// <summary>
        /// Full file path, set once by CheckSettingsFile; both reading and writing depend on it.
        /// </summary>
        private string _settingsFilepath;

        public ConnSettingsFileController(ConnectionSettingsModel connectionSettingsModel)
        {
            this.connectionSettingsModel = connectionSettingsModel;
            // ExecutingPath is stored before the directory and file checks run. The file check
            // must follow the directory check so the folder exists when the file is created.
            getExecutingPath();
            CheckSettingsPath();
            CheckSettingsFile();
        }

        private void getExecutingPath()
        {
            connectionSettingsModel.ExecutingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void CheckSettingsPath()
        {
            if (!Directory.Exists(connectionSettingsModel.SettingsDirectory))
            {
                Directory.CreateDirectory(connectionSettingsModel.SettingsDirectory);
            }
        }

        private void CheckSettingsFile()
        {
            _settingsFilepath = Path.Combine(connectionSettingsModel.SettingsDirectory, connectionSettingsModel.SettingsFileName);
            if (!File.Exists(_settingsFilepath))
            {
                // The stream returned by File.Create is closed at once so the writer in
                // WriteXMLSettings can open the same file.
                File.Create(_settingsFilepath).Close();
                SaveConnectionsettings();
            }
            else
            {
                LoadConnectionSettings();
            }
        }

        public void LoadConnectionSettings()
        {
            ReadXMLSettings();
            ReadSerializableToMainConnSetModel();
        }

        private void ReadXMLSettings()
        {
            try
            {
                using (StreamReader reader = new StreamReader(_settingsFilepath, System.Text.Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SerializableConnectionSettings));
                    connectionSettingsModel.SerializableConnectionSettings = (SerializableConnectionSettings)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogManager.BuildLogMessage("ConnSettingsFileController.ReadXMLSettings", ex));
                // On an unreadable or malformed file, the model's current values are written back,
                // replacing the file's contents.
                SaveConnectionsettings();
            }
        }

        private void ReadSerializableToMainConnSetModel()
        {
            string primaryIP = connectionSettingsModel.SerializableConnectionSettings.PrimaryConnectionData.IPAddressPrimary;
            string secondaryIP = connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.IPAddressSecondary;
            // Each port is taken only together with a valid address; if the address fails the
            // check, the model keeps its earlier address and port.
            if (IsIPAddressValid(primaryIP))
            {
                connectionSettingsModel.PrimaryIP = primaryIP;
                connectionSettingsModel.PrimaryPort = connectionSettingsModel.SerializableConnectionSettings.PrimaryConnectionData.PortPrimary;
            }
            if(IsIPAddressValid(secondaryIP))
            {
                connectionSettingsModel.SecondaryIP = secondaryIP;
                connectionSettingsModel.SecondaryPort = connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.PortSecondary;
            }
            // NodeRemap is copied without any check, even when the secondary address was rejected.
            connectionSettingsModel.NodeRemap = connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.NodeRemap;
        }

        private bool IsIPAddressValid(string InputIPAddress)
        {
            if (string.IsNullOrEmpty(InputIPAddress))
                return false;

            // TryParse also accepts shortened forms such as "10.1", which parse as IPv4 yet
            // contain one dot, so the later dot count rejects them; "::1" parses but fails the
            // IPv4 family check.
            if (!IPAddress.TryParse(InputIPAddress, out _))
                return false;

            // Ensure it's an IPv4 address
            if (IPAddress.Parse(InputIPAddress).AddressFamily != AddressFamily.InterNetwork)
                return false;

            // Ensure there are exactly 3 dots
            if (InputIPAddress.Count(c => c == '.') != 3)
                return false;

            return true;
        }

        public void ApplyConnSettings()
        {
            SaveConnectionsettings();
        }

        private void SaveConnectionsettings()
        {
            try
            {
                // Model properties are copied into the serializable object first, so the file
                // reflects the latest model values.
                WriteMainConnSetModelToSerializable();
                WriteXMLSettings(connectionSettingsModel.SerializableConnectionSettings);
            }
            catch (Exception ex)
            {
                Log.Error(LogManager.BuildLogMessage("ConnSettingsFileController.SaveConnectionsettings", ex));
            }
        }

        private void WriteXMLSettings(SerializableConnectionSettings data)
        {
            try
            {
                using StreamWriter writer = new StreamWriter(_settingsFilepath);
                // A StreamWriter opened with only a path overwrites any existing content and
                // writes UTF-8, which matches the reader's encoding.
                XmlSerializer serializer = new XmlSerializer(typeof(SerializableConnectionSettings));
                serializer.Serialize(writer, data);
                writer.Close();
            }
            catch (Exception ex)
            {
                Log.Error(LogManager.BuildLogMessage("ConnSettingsFileController.WriteXMLSettings", ex));
            }
        }

        private void WriteMainConnSetModelToSerializable()
        {
            // Unlike loading, no address check is made here, so whatever the model holds is
            // written out.
            connectionSettingsModel.SerializableConnectionSettings.PrimaryConnectionData.IPAddressPrimary = connectionSettingsModel.PrimaryIP;
            connectionSettingsModel.SerializableConnectionSettings.PrimaryConnectionData.PortPrimary = connectionSettingsModel.PrimaryPort;
            connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.IPAddressSecondary = connectionSettingsModel.SecondaryIP;
            connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.PortSecondary = connectionSettingsModel.SecondaryPort;
            connectionSettingsModel.SerializableConnectionSettings.SecondaryConnectionData.NodeRemap = connectionSettingsModel.NodeRemap;
        }
    }
}
