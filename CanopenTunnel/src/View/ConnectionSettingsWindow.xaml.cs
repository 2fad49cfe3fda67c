using CanopenTunnel.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace CanopenTunnel.View
{
    /// <summary>
    /// Connection settings window. It lives as long as the program: closing only hides it, and the
    /// view model hides it on Loaded, Apply and Cancel. The DataContext is the
    /// ConnectionSettingsViewModel.
    /// </summary>
    public partial class ConnectionSettingsWindow : Window, IConnectionSettings
    {
        /// <summary>
        /// Creates the window; its first Loaded runs the view model's loaded command.
        /// </summary>
        public ConnectionSettingsWindow()
        {
            InitializeComponent();

            this.Loaded += (s, e) => (this.DataContext as ConnectionSettingsViewModel)?.ConnectionSettingsWindowLoadedCommand.Execute(null);
            this.Closing += this.ConnectionSettingsWindow_Closing;
        }

        /// <summary>
        /// Shows the window as a dialog centred over the main window.
        /// </summary>
        public bool? ShowDialogOnOwnerLocation()
        {
            Window mainWindow = Application.Current.MainWindow;
            if (mainWindow != null && mainWindow != this)
            {
                this.Owner = mainWindow;
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return this.ShowDialog();
        }

        /// <summary>
        /// Closing is cancelled and the window only hidden, so the instance can be shown again.
        /// </summary>
        private void ConnectionSettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
