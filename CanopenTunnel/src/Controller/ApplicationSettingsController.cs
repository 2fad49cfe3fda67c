/*
 * Keeps the application settings in step between an in-memory settings model and an XML file in a
 * settings folder. The constructor stores the executable's folder, makes sure the settings folder
 * exists, and then either writes a new file from the current values or loads the existing file.
 * Loading deserializes the file into the serializable model and copies its fields into the
 * application model. Saving copies the fields the other way and then serializes. Both models are
 * passed in by the caller, and every later load or save uses the file path worked out during
 * construction.
 */
using CanopenTunnel.Model;
using CanopenTunnel.Model.Serializable;
using Serilog;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace CanopenTunnel.Controller
{
    public class ApplicationSettingsController
    {
        private ApplicationSettingsModel applicationSettingsModel;
        /// <summary>
        /// Starts as the instance passed to the constructor, but each successful read replaces it
        /// with the newly deserialized object. After a load, WritePreparation writes into that new
        /// object, not into the caller's instance.
        /// </summary>
        private SerializableSettingsModel serializableSettingsModel;
        /// <summary>
        /// Set once in CheckSettingsFile during construction and used by both the reader and the
        /// writer.
        /// </summary>
        private string settingsFilepath;

        public ApplicationSettingsController(
            ApplicationSettingsModel applicationSettingsModel,
            SerializableSettingsModel serializableSettingsModel
            )
        {
            this.applicationSettingsModel = applicationSettingsModel;
            this.serializableSettingsModel = serializableSettingsModel;

            // The order matters: File.Create throws DirectoryNotFoundException when the folder is
            // missing, so the folder must exist before the file check. Exceptions from these three
            // steps are not caught and propagate out of the constructor.
            GetExecutingPath();
            CheckSettingsPath();
            CheckSettingsFile();
        }

        private void GetExecutingPath()
        {
            // Location is the full path of the loaded assembly file, so GetDirectoryName drops the
            // file name: C:\Apps\Tunnel\CanopenTunnel.dll gives C:\Apps\Tunnel.
            applicationSettingsModel.ExecutingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void CheckSettingsPath()
        {
            if (!Directory.Exists(this.applicationSettingsModel.SettingsDirectory))
            {
                // CreateDirectory also builds any missing parent folders along the path.
                Directory.CreateDirectory(this.applicationSettingsModel.SettingsDirectory);
            }
        }

        private void CheckSettingsFile()
        {
            this.settingsFilepath = Path.Combine(this.applicationSettingsModel.SettingsDirectory, this.applicationSettingsModel.SettingsFileName);
            // On a first run there is no file, so an empty file is created and filled from the
            // current in-memory values. Otherwise the file's contents overwrite the in-memory
            // values.
            if (!File.Exists(settingsFilepath))
            {
                // Close releases the handle from File.Create at once, so the StreamWriter opened
                // by the save can open the same path. If that save fails, the empty file remains,
                // and the next load fails to deserialize it and logs the error.
                File.Create(settingsFilepath).Close();
                SaveApplicationSettings();
            }
            else
            {
                LoadApplicationSettings();
            }
        }

        /// <summary>
        /// Restores the defaults in memory only. For both connections, PDO, both SDO directions and
        /// NMT forwarding are turned on and every other protocol is turned off; ExcludeForceSensors
        /// is turned on. Nothing is persisted until SaveApplicationSettings runs.
        /// </summary>
        public void ResetApplicationSettings()
        {
            // primary connection
            applicationSettingsModel.PrimaryConnectionPDOForwarding = true;
            applicationSettingsModel.PrimaryConnectionSDOCsForwarding = true;
            applicationSettingsModel.PrimaryConnectionSDOScForwarding = true;
            applicationSettingsModel.PrimaryConnectionNMTForwarding = true;
            applicationSettingsModel.PrimaryConnectionEMCYForwarding = false;
            applicationSettingsModel.PrimaryConnectionSRDOForwarding = false;
            applicationSettingsModel.PrimaryConnectionNCPForwarding = false;
            applicationSettingsModel.PrimaryConnectionECForwarding = false;
            applicationSettingsModel.PrimaryConnectionLSSForwarding = false;

            // secondary connection
            applicationSettingsModel.SecondaryConnectionPDOForwarding = true;
            applicationSettingsModel.SecondaryConnectionSDOCsForwarding = true;
            applicationSettingsModel.SecondaryConnectionSDOScForwarding = true;
            applicationSettingsModel.SecondaryConnectionNMTForwarding = true;
            applicationSettingsModel.SecondaryConnectionEMCYForwarding = false;
            applicationSettingsModel.SecondaryConnectionSRDOForwarding = false;
            applicationSettingsModel.SecondaryConnectionNCPForwarding = false;
            applicationSettingsModel.SecondaryConnectionECForwarding = false;
            applicationSettingsModel.SecondaryConnectionLSSForwarding = false;

            // misc.
            applicationSettingsModel.AutoConnect = false;
            applicationSettingsModel.StartMinimized = false;
            applicationSettingsModel.ExcludeForceSensors = true;
            applicationSettingsModel.EnablePdoThrottling = false;
            applicationSettingsModel.DropForeignSdo = false;
        }

        /// <summary>
        /// Any failure, such as malformed XML or a missing protocol section, is logged rather than
        /// thrown, and in those two cases the application model keeps its previous values.
        /// </summary>
        public void LoadApplicationSettings()
        {
            try
            {
                // ReadAftermath reads from the object that ReadXMLSettings stores in the field, so
                // the read must finish first.
                ReadXMLSettings();

                ReadAftermath();
            }
            catch (Exception e)
            {
                // Because the error is swallowed here, construction still completes when the
                // existing file cannot be read.
                Log.Error(LogManager.BuildLogMessage("ApplicationSettingsController.LoadApplicationSettings", e));
            }
        }

        /// <summary>
        /// Reads the settings data structure from the settings file.
        /// </summary>
        private void ReadXMLSettings()
        {
            using (StreamReader reader = new StreamReader(this.settingsFilepath, System.Text.Encoding.UTF8))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SerializableSettingsModel));
                // Elements absent from the XML keep the defaults set by the parameterless
                // constructors. If the SerializableProtocol element is absent, that property stays
                // null and ReadAftermath throws on its first line before anything is copied.
                this.serializableSettingsModel = (SerializableSettingsModel)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Copies nine protocol flags per connection plus five general options into the application
        /// model. Its field list must match WritePreparation, so that every saved value is also
        /// restored.
        /// </summary>
        private void ReadAftermath()
        {
            // primary connection
            applicationSettingsModel.PrimaryConnectionPDOForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionPDOForwarding;
            applicationSettingsModel.PrimaryConnectionSDOCsForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionSDOCsForwarding;
            applicationSettingsModel.PrimaryConnectionSDOScForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionSDOScForwarding;
            applicationSettingsModel.PrimaryConnectionNMTForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionNMTForwarding;
            applicationSettingsModel.PrimaryConnectionEMCYForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionEMCYForwarding;
            applicationSettingsModel.PrimaryConnectionSRDOForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionSRDOForwarding;
            applicationSettingsModel.PrimaryConnectionNCPForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionNCPForwarding;
            applicationSettingsModel.PrimaryConnectionECForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionECForwarding;
            applicationSettingsModel.PrimaryConnectionLSSForwarding = serializableSettingsModel.SerializableProtocol.PrimaryConnectionLSSForwarding;

            // secondary connection
            applicationSettingsModel.SecondaryConnectionPDOForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionPDOForwarding;
            applicationSettingsModel.SecondaryConnectionSDOCsForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionSDOCsForwarding;
            applicationSettingsModel.SecondaryConnectionSDOScForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionSDOScForwarding;
            applicationSettingsModel.SecondaryConnectionNMTForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionNMTForwarding;
            applicationSettingsModel.SecondaryConnectionEMCYForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionEMCYForwarding;
            applicationSettingsModel.SecondaryConnectionSRDOForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionSRDOForwarding;
            applicationSettingsModel.SecondaryConnectionNCPForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionNCPForwarding;
            applicationSettingsModel.SecondaryConnectionECForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionECForwarding;
            applicationSettingsModel.SecondaryConnectionLSSForwarding = serializableSettingsModel.SerializableProtocol.SecondaryConnectionLSSForwarding;

            // misc.
            applicationSettingsModel.AutoConnect = serializableSettingsModel.AutoConnect;
            applicationSettingsModel.StartMinimized = serializableSettingsModel.StartMinimized;
            applicationSettingsModel.ExcludeForceSensors = serializableSettingsModel.ExcludeForceSensors;
            applicationSettingsModel.EnablePdoThrottling = serializableSettingsModel.EnablePdoThrottling;
            applicationSettingsModel.DropForeignSdo = serializableSettingsModel.DropForeignSdo;
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so callers get no signal that the file was not
        /// written.
        /// </summary>
        public void SaveApplicationSettings()
        {
            try
            {
                // WritePreparation runs first so that the object handed to the serializer holds
                // the current values. If SerializableProtocol is null, it throws on its first
                // assignment and the file is never opened.
                WritePreparation();

                WriteXMLSettings(serializableSettingsModel);
            }
            catch (Exception e)
            {
                Log.Error(LogManager.BuildLogMessage("ApplicationSettingsController.SaveApplicationSettings", e));
            }
        }

        /// <summary>
        /// Creating the StreamWriter truncates the existing file and writes UTF-8 by default. The
        /// using declaration disposes the writer even when Serialize throws, in which case the file
        /// may be left truncated.
        /// </summary>
        private void WriteXMLSettings(SerializableSettingsModel data)
        {
            using StreamWriter writer = new StreamWriter(this.settingsFilepath);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableSettingsModel));
            serializer.Serialize(writer, data);
            writer.Close();
        }

        /// <summary>
        /// Mirrors ReadAftermath in the opposite direction, copying the same twenty-three values
        /// into the serializable model and its SerializableProtocol object.
        /// </summary>
        private void WritePreparation()
        {
            // primary connection
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionPDOForwarding = applicationSettingsModel.PrimaryConnectionPDOForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionSDOCsForwarding = applicationSettingsModel.PrimaryConnectionSDOCsForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionSDOScForwarding = applicationSettingsModel.PrimaryConnectionSDOScForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionNMTForwarding = applicationSettingsModel.PrimaryConnectionNMTForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionEMCYForwarding = applicationSettingsModel.PrimaryConnectionEMCYForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionSRDOForwarding = applicationSettingsModel.PrimaryConnectionSRDOForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionNCPForwarding = applicationSettingsModel.PrimaryConnectionNCPForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionECForwarding = applicationSettingsModel.PrimaryConnectionECForwarding;
            serializableSettingsModel.SerializableProtocol.PrimaryConnectionLSSForwarding = applicationSettingsModel.PrimaryConnectionLSSForwarding;

            // secondary connection
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionPDOForwarding = applicationSettingsModel.SecondaryConnectionPDOForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionSDOCsForwarding = applicationSettingsModel.SecondaryConnectionSDOCsForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionSDOScForwarding = applicationSettingsModel.SecondaryConnectionSDOScForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionNMTForwarding = applicationSettingsModel.SecondaryConnectionNMTForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionEMCYForwarding = applicationSettingsModel.SecondaryConnectionEMCYForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionSRDOForwarding = applicationSettingsModel.SecondaryConnectionSRDOForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionNCPForwarding = applicationSettingsModel.SecondaryConnectionNCPForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionECForwarding = applicationSettingsModel.SecondaryConnectionECForwarding;
            serializableSettingsModel.SerializableProtocol.SecondaryConnectionLSSForwarding = applicationSettingsModel.SecondaryConnectionLSSForwarding;

            // misc.
            serializableSettingsModel.AutoConnect = applicationSettingsModel.AutoConnect;
            serializableSettingsModel.StartMinimized = applicationSettingsModel.StartMinimized;
            serializableSettingsModel.ExcludeForceSensors = applicationSettingsModel.ExcludeForceSensors;
            serializableSettingsModel.EnablePdoThrottling = applicationSettingsModel.EnablePdoThrottling;
            serializableSettingsModel.DropForeignSdo = applicationSettingsModel.DropForeignSdo;
        }
    }
}
