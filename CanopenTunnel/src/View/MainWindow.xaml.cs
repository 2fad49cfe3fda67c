using CanopenTunnel.ViewModel;
using System.Windows;

namespace CanopenTunnel.View
{
    /// <summary>
    /// Main window: the two links, the protocols and the commands. The DataContext is the
    /// MainViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The long-lived connection settings window, handed over by App.
        /// </summary>
        private ConnectionSettingsWindow connectionSettingsWindow;

        /// <summary>
        /// Creates the main window with the connection settings window it opens.
        /// </summary>
        public MainWindow(ConnectionSettingsWindow connectionSettingsWindow)
        {
            InitializeComponent();

            this.connectionSettingsWindow = connectionSettingsWindow;
        }

        /// <summary>
        /// Shows the connection settings window as a dialog over this window.
        /// </summary>
        private void ConnectionSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            this.connectionSettingsWindow.ShowDialogOnOwnerLocation();
        }

        /// <summary>
        /// Shows a new application settings window as a dialog over this window.
        /// </summary>
        private void ApplicationSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            new ApplicationSettingsWindow
            {
                Owner = this,
                DataContext = ((MainViewModel)this.DataContext).ApplicationSettingsViewModel
            }.ShowDialog();
        }
    }
}
