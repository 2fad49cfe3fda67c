/*
 * Persists connection settings in a key=value text file and applies them to the settings models.
 * The file path is built by getPath from FileHandlingModel's path and name and kept in exePath;
 * the constructor computes it once and hooks both model properties so that a change recomputes the
 * path and then reloads. loadData reads the file through readFile and sets each known key on
 * SettingsModel or, for the device path, through HidSettingsController. When nothing is read it
 * may call writeFile, which writes the current values under the same twelve keys loadData
 * understands.
 */
using ConnectionSettings.Model;
using WpfHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ConnectionSettings.Controller
{
    public class FileHandlingController : ObservableObject
    {
        private SettingsModel settingsModel;
        private FileHandlingModel fileHandlingModel;
        private HidSettingsController hidSettingsController;
        /// <summary>
        /// Full path of the settings file; despite the name it lies beside the entry assembly only
        /// when FileHandlingModel gives no path.
        /// </summary>
        private string exePath;
        public FileHandlingController(SettingsModel settingsModel, HidSettingsController hidSettingsController, FileHandlingModel fileHandlingModel) : base(false)
        {
            this.settingsModel = settingsModel;
            this.hidSettingsController = hidSettingsController;
            this.fileHandlingModel = fileHandlingModel;
            exePath = getPath();
            // exePath has to be refreshed before loadData runs, because loadData reads whatever
            // path exePath holds at that moment.
            this.AddChainedAction(fileHandlingModel, nameof(FileHandlingModel.ConnectionSettingsFilePath), () =>
            {
                exePath = getPath();
                loadData();
            });
            this.AddChainedAction(fileHandlingModel, nameof(FileHandlingModel.ConnectionSettingsFileName), () =>
            {
                exePath = getPath();
                loadData();
            });
        }

        /// <summary>
        /// Only the directory part of ConnectionSettingsFilePath is used; the file name comes from
        /// ConnectionSettingsFileName, falling back to "ConnectionSettings.ini". For example, a
        /// path of C:\cfg\old.ini with an empty name gives C:\cfg\ConnectionSettings.ini. Without a
        /// path, the directory of the entry assembly takes its place.
        /// </summary>
        private string getPath()
        {
            string directoryPath;
            if (!string.IsNullOrEmpty(fileHandlingModel.ConnectionSettingsFilePath))
            {
                directoryPath = Path.GetDirectoryName(fileHandlingModel.ConnectionSettingsFilePath);
                if (!string.IsNullOrEmpty(fileHandlingModel.ConnectionSettingsFileName))
                {
                    directoryPath = directoryPath + @"\" + fileHandlingModel.ConnectionSettingsFileName;
                }
                else
                {
                    directoryPath = directoryPath + @"\" + "ConnectionSettings.ini";
                }
                // Uri.LocalPath turns the assembled string back into a local file-system path.
                return new Uri(directoryPath).LocalPath;
            }
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (!string.IsNullOrEmpty(fileHandlingModel.ConnectionSettingsFileName))
            {
                path = path + @"\" + fileHandlingModel.ConnectionSettingsFileName;
            }
            else
            {
                path = path + @"\" + "ConnectionSettings.ini";
            }
            return new Uri(path).LocalPath;
        }


        /// <summary>
        /// A line without "=" is skipped and a repeated key keeps its last value; a missing file
        /// gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> readFile(string path)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                List<string> configIniLines = new List<string>(File.ReadAllLines(path));
                foreach (string line in configIniLines)
                {
                    // Only the first two pieces are kept, so "a=b=c" stores key "a" with value
                    // "b". Keys are not trimmed, so "a = b" stores key "a " and no case in
                    // loadData matches it.
                    var lineArray = line.Split('=');
                    if (lineArray.Length < 2)
                    {
                        continue;
                    }
                    dict[lineArray[0]] = lineArray[1];
                }
            }
            catch (Exception) { }
            return dict;
        }

        public void loadData()
        {

            // An empty result, whether from no file or no line with "=", leads to the
            // write-default branch below.
            Dictionary<string, string> dict = readFile(exePath);
            if (dict.Count > 0)
            {
                // Each entry is applied inside its own try, so a value that Enum.Parse or Convert
                // cannot read only skips that key and prints the exception message. Keys outside
                // the switch are ignored.
                for (int i = 0; i < dict.Count; i++)
                {
                    try
                    {
                        if (dict.ElementAt(i).Value != null)
                        {
                            switch (dict.ElementAt(i).Key)
                            {
                                case "SerialPorts":
                                    // The file holds the port number; a port whose name ("COM" +
                                    // number) is not in the current SerialPorts list is skipped,
                                    // which keeps the selection at its earlier value.
                                    if (!settingsModel.SerialSettingsModel.SerialPorts.Contains("COM" + dict.ElementAt(i).Value))
                                    {
                                        //break here to ignore port value, since the serial port is not connected
                                        break;
                                    }
                                    // Convert.ToUInt16 reads the same number the COM check used,
                                    // for example "3" for COM3.
                                    settingsModel.SerialSettingsModel.SelectedPort = Convert.ToUInt16(dict.ElementAt(i).Value);
                                    break;
                                // Enum values are stored by member name, as writeFile writes them
                                // with ToString; Enum.Parse also accepts a numeric string.
                                case "SerialBaudrate":
                                    settingsModel.SerialSettingsModel.BaudratesSerialport = (Model.Enum.BaudratesSerialport)Enum.Parse(typeof(Model.Enum.BaudratesSerialport), dict.ElementAt(i).Value);
                                    break;
                                case "SerialHandshake":
                                    settingsModel.SerialSettingsModel.Handshake = (Model.Enum.Handshake)Enum.Parse(typeof(Model.Enum.Handshake), dict.ElementAt(i).Value);
                                    break;
                                case "SerialParity":
                                    settingsModel.SerialSettingsModel.Parity = (Model.Enum.Parity)Enum.Parse(typeof(Model.Enum.Parity), dict.ElementAt(i).Value);
                                    break;
                                case "SerialStopBits":
                                    settingsModel.SerialSettingsModel.StopBits = (Model.Enum.StopBits)Enum.Parse(typeof(Model.Enum.StopBits), dict.ElementAt(i).Value);
                                    break;

                                case "EthCanGatewayType":
                                    settingsModel.EthernetSettingsModel.CanGatewayTypes = (Model.Enum.CanGatewayTypes)Enum.Parse(typeof(Model.Enum.CanGatewayTypes), dict.ElementAt(i).Value);
                                    break;
                                case "EthIpAddress":
                                    // The address text is taken as it stands, with no parsing.
                                    settingsModel.EthernetSettingsModel.IpAddress = dict.ElementAt(i).Value;
                                    break;
                                case "EthPort":
                                    settingsModel.EthernetSettingsModel.Port = (Model.Enum.EthernetPort)Enum.Parse(typeof(Model.Enum.EthernetPort), dict.ElementAt(i).Value);
                                    break;

                                case "HidDevicePath":
                                    // The HID device is restored through HidSettingsController
                                    // with the stored path rather than set on a model property.
                                    hidSettingsController.TryRestoreSelectedDeviceByPath(dict.ElementAt(i).Value);
                                    break;

                                case "CfgConnectionType":
                                    settingsModel.ConnectionType = (Model.Enum.ConnectionType)Enum.Parse(typeof(Model.Enum.ConnectionType), dict.ElementAt(i).Value);
                                    break;

                                case "CfgCanBaudrate":
                                    settingsModel.CanBaudrate = (Model.Enum.CanBaudrates)Enum.Parse(typeof(Model.Enum.CanBaudrates), dict.ElementAt(i).Value);
                                    break;

                                case "CfgSdoTimeout":
                                    // Non-numeric text makes Convert.ToInt32 throw, which the
                                    // catch reports before moving to the next key.
                                    settingsModel.SdoTimeout = Convert.ToInt32(dict.ElementAt(i).Value);
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.Message);
                    }
                }
            }
            else
            {
                // The default file is written only when the model allows it; otherwise a missing
                // file stays missing.
                if(fileHandlingModel.AllowWriteForPredefindeConnection)
                {
                    writeFile();
                }
            }
        }

        public void writeFile()
        {

            // File.Create followed by Close creates the file or empties an existing one, and the
            // StreamWriter with append false then overwrites it.
            File.Create(exePath).Close();
            StreamWriter sw = new StreamWriter(exePath, false);
            // The keys written here match the switch cases in loadData one for one, so a file
            // written here reloads all twelve values.
            sw.WriteLine("CfgConnectionType=" + settingsModel.ConnectionType.ToString());
            sw.WriteLine("CfgCanBaudrate=" + settingsModel.CanBaudrate.ToString());
            sw.WriteLine("CfgSdoTimeout=" + settingsModel.SdoTimeout.ToString());
            // SelectedPort is written as a bare number, which loadData turns back into "COM" plus
            // that number for its presence check.
            sw.WriteLine("SerialPorts=" + settingsModel.SerialSettingsModel.SelectedPort.ToString());
            sw.WriteLine("SerialBaudrate=" + settingsModel.SerialSettingsModel.BaudratesSerialport.ToString());
            sw.WriteLine("SerialHandshake=" + settingsModel.SerialSettingsModel.Handshake.ToString());
            sw.WriteLine("SerialParity=" + settingsModel.SerialSettingsModel.Parity.ToString());
            sw.WriteLine("SerialStopBits=" + settingsModel.SerialSettingsModel.StopBits.ToString());
            sw.WriteLine("EthCanGatewayType=" + settingsModel.EthernetSettingsModel.CanGatewayTypes.ToString());
            sw.WriteLine("EthIpAddress=" + settingsModel.EthernetSettingsModel.IpAddress);
            sw.WriteLine("EthPort=" + settingsModel.EthernetSettingsModel.Port.ToString());
            sw.WriteLine("HidDevicePath=" + settingsModel.HidSettingsModel.DevicePath);
            sw.Close();
        }

    }
}
