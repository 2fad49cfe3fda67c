using WpfHelper;

namespace CanopenTunnel.Model
{
    /// <summary>
    /// Holds the runtime option flags and the file and directory names. Every setter raises
    /// PropertyChanged so bound views refresh, including when the new value equals the old one.
    /// </summary>
    public class SettingsModel : ObservableObject
    {
        private bool _isInTrialVersion;
        private bool autoConnect;
        private bool startMinimized;
        private bool excludeForceSensors;
        private bool enablePdoThrottling;
        private bool dropForeignSdo;
        private bool missingLibraries;
        private bool _helpAvailable;

        /// <summary>
        /// Gets/sets the path of the settings.
        /// </summary>
        public string SettingsFileName { get; set; } = "ApplicationSettings.xml";

        /// <summary>
        /// This starts as true, so the trial counts as expired until something sets it otherwise.
        /// </summary>
        private bool _isTrialExpired = true;

        /// <summary>
        /// This is fixed at construction and has no setter, so MissingLibrariesErrorMsg always
        /// returns this text.
        /// </summary>
        private string missingLibrariesErrorMsg = "Library Error!";

        /// <summary>
        /// Gets/sets the path of the connection settings.
        /// </summary>
        public string ConnectionSettingsLibraryFileName { get; set; } = "ConnectionSettings.dll";

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsModel"/> class.
        /// </summary>
        public SettingsModel() : base(false)
        {
        }

        /// <summary>
        /// Gets/sets the executing path of the application
        /// </summary>
        public string ExecutingPath { get; set; }

        /// <summary>
        /// Gets/sets the local directory of the settings.
        /// </summary>
        public string SettingsDirectory => System.IO.Path.Combine(new[] { this.ExecutingPath + "\\Settings\\" });

        /// <summary>
        /// Gets/sets is the applicationment is in trial version.
        /// </summary>
        public bool IsInTrialVersion
        {
            // Setting this only records the value and notifies bindings. Nothing in this class
            // acts on the trial state.
            get { return _isInTrialVersion; }
            set
            {
                _isInTrialVersion = value;
                RaisePropertyChangedEvent("IsInTrialVersion");
            }
        }

        /// <summary>
        /// Gets/returns what trial message.
        /// </summary>
        public string TrialVersion => "Trial Period";

        /// <summary>
        /// Gets/sets is the applicationment is in trial version end.
        /// </summary>
        public bool IsTrialExpired
        {
            // The default is true (see the field). Views bound to this show the expired state
            // until it is set to false.
            get { return _isTrialExpired; }
            set
            {
                _isTrialExpired = value;
                RaisePropertyChangedEvent("IsTrialExpired");
            }
        }

        /// <summary>
        /// Gets/returns what trial message.
        /// </summary>
        public string TrialExpired => TrialVersion + " expired";

        /// <summary>
        /// This mirrors SerializableSettingsModel.AutoConnect. The settings controller copies
        /// values between the two on load and save.
        /// </summary>
        public bool AutoConnect
        {
            get { return autoConnect; }
            set
            {
                autoConnect = value;
                RaisePropertyChangedEvent("AutoConnect");
            }
        }

        public bool StartMinimized
        {
            get { return startMinimized; }
            set
            {
                startMinimized = value;
                RaisePropertyChangedEvent("StartMinimized");
            }
        }

        /// <summary>
        /// This is the only option here whose persisted default is true. Resetting the settings
        /// also sets it to true.
        /// </summary>
        public bool ExcludeForceSensors
        {
            get { return excludeForceSensors; }
            set
            {
                excludeForceSensors = value;
                RaisePropertyChangedEvent("ExcludeForceSensors");
            }
        }

        public bool EnablePdoThrottling
        {
            get { return enablePdoThrottling; }
            set
            {
                enablePdoThrottling = value;
                RaisePropertyChangedEvent("EnablePdoThrottling");
            }
        }

        public bool DropForeignSdo
        {
            get { return dropForeignSdo; }
            set
            {
                dropForeignSdo = value;
                RaisePropertyChangedEvent("DropForeignSdo");
            }
        }

        public bool MissingLibraries
        {
            get { return missingLibraries; }
            set
            {
                missingLibraries = value;
                RaisePropertyChangedEvent("MissingLibraries");
            }
        }

        /// <summary>
        /// This is read-only, and the text is the field's initializer.
        /// </summary>
        public string MissingLibrariesErrorMsg => missingLibrariesErrorMsg;

        /// <summary>
        /// Gets the directory path of the user guide.
        /// </summary>
        public string HelpDirectory => System.IO.Path.Combine(new[] { this.ExecutingPath + "\\Doc\\" });

        /// <summary>
        /// Gets the path of the user guide.
        /// </summary>
        public string HelpFileName => "CANopenTunnel_UserGuide.pdf";

        /// <summary>
        /// Gets/sets is the help file available.
        /// </summary>
        public bool HelpAvailable
        {
            // Only records availability and notifies. The path to check is HelpDirectory combined
            // with HelpFileName.
            get { return _helpAvailable; }
            set
            {
                _helpAvailable = value;
                RaisePropertyChangedEvent("HelpAvailable");
            }
        }


    }
}
