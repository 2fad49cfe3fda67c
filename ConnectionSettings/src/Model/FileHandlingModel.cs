/*
 * Observable holder for the location of the connection-settings file, kept as a separate path and
 * file name, plus a flag about writing predefined connections.
 */
namespace ConnectionSettings.Model
{
    using WpfHelper;

    public class FileHandlingModel : ObservableObject
    {

        private string _connectionSettingsFilePath;
        private string _connectionSettingsFileName;

        public FileHandlingModel() { }

        public string ConnectionSettingsFilePath
        {
            get { return this._connectionSettingsFilePath; }
            set { this._connectionSettingsFilePath = value; this.RaisePropertyChangedEvent(); }
        }

        public string ConnectionSettingsFileName
        {
            get { return this._connectionSettingsFileName; }
            set { this._connectionSettingsFileName = value; this.RaisePropertyChangedEvent(); }
        }

        /// <summary>
        /// Auto-property: unlike the path and the name, changing it raises no change notification.
        /// </summary>
        public bool AllowWriteForPredefindeConnection { get; set; }

    }
}
