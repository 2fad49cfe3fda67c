using CanopenTunnel.Controller;
using CanopenTunnel.View;
using CanopenTunnel.ViewModel;
using System;
using System.Windows;

namespace CanopenTunnel
{
    /// <summary>
    /// The program's start: sets up logging, builds the object graph, shows the windows and
    /// starts the automatic connection.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The view model of the main window; null until the object graph is built.
        /// </summary>
        private MainViewModel mainViewModel;

        /// <summary>
        /// Sets up logging from the first command-line argument (verbose, debug, info, warning,
        /// error or fatal), builds the object graph and shows the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var logLevel = LogManager.GetLogLevel(e.Args.Length > 0 ? e.Args[0] : null);
            LogManager.SetupLogging(logLevel);

            // The connection settings window lives as long as the program. It is shown once here
            // so its Loaded command loads the settings; that command hides it again.
            var connectionSettingsWindow = new ConnectionSettingsWindow();
            this.mainViewModel = TunnelStart.Build(connectionSettingsWindow);
            connectionSettingsWindow.DataContext = this.mainViewModel.ConnectionSettingsViewModel;
            connectionSettingsWindow.Show();

            var mainWindow = new MainWindow(connectionSettingsWindow);
            mainWindow.DataContext = this.mainViewModel;
            if (this.mainViewModel.SettingsModel.StartMinimized)
            {
                mainWindow.WindowState = WindowState.Minimized;
            }

            // The first window created becomes MainWindow by default, which here would be the
            // connection settings window; ShutdownMode OnMainWindowClose needs the main window.
            this.MainWindow = mainWindow;

            // AutoConnectFailed is raised on a worker thread, so the message box is shown through
            // the dispatcher.
            this.mainViewModel.MainController.AutoConnectFailed += (sender, args) =>
                this.Dispatcher.BeginInvoke(new Action(() =>
                    MessageBox.Show(mainWindow, "The automatic connection failed.", "Connection",
                        MessageBoxButton.OK, MessageBoxImage.Warning)));

            mainWindow.Show();

            _ = this.mainViewModel.AutoConnectAsync();
        }

        /// <summary>
        /// Disconnects both links and closes the log.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (this.mainViewModel != null)
            {
                this.mainViewModel.MainController.CommController.DisconnectBothConnections();
            }
            LogManager.CloseLogging();

            base.OnExit(e);
        }
    }
}
