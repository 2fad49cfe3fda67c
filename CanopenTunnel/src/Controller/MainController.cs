/*
 * Holds the communication, settings and statistics controllers it was built with, exposes them
 * read-only, forwards license and statistics actions to them, and raises an event when automatic
 * connection fails.
 */
using System;

namespace CanopenTunnel.Controller
{
    public class MainController
    {
        private CommunicationController _commController;
        private SettingsController _settingsController;
        /// <summary>
        /// Backing field for the StatisticsController property, which is only set through its
        /// private setter in the constructor.
        /// </summary>
        private StatisticsController statisticsController;

        public MainController(CommunicationController communicationController,
                            SettingsController settingsController,
                            StatisticsController statisticsController)
        {
            _commController = communicationController;
            _settingsController = settingsController;
            this.StatisticsController = statisticsController;
        }

        public CommunicationController CommController
        {
            get
            {
                return _commController;
            }
        }

        public SettingsController SettingsController
        {
            get
            {
                return _settingsController;
            }
        }

        public StatisticsController StatisticsController
        {
            get { return statisticsController; }
            private set { statisticsController = value; }
        }

        public void RequestLcLicense()
        {
            // Forwards directly, so any exception from the communication controller reaches the
            // caller unchanged.
            _commController.CreateLcLicenseRequest();
        }

        public void ImportLcLicense()
        {
            _commController.ImportLcLicense();
        }

        public void ResetStatistics()
        {
            this.StatisticsController.ResetStatistics();
        }

        /// <summary>
        /// Raised only through RaiseAutoConnectFailed, with this controller as sender.
        /// </summary>
        public event EventHandler AutoConnectFailed;

        protected virtual void OnAutoConnectFailed(EventArgs e)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null reference.
            EventHandler handler = AutoConnectFailed;
            handler?.Invoke(this, e);
        }

        public void RaiseAutoConnectFailed()
        {
            OnAutoConnectFailed(EventArgs.Empty);
        }
    }
}
