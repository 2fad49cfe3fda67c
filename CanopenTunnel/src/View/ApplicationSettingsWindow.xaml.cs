using CanopenTunnel.ViewModel;
using System.Windows;

namespace CanopenTunnel.View
{
    /// <summary>
    /// Application settings dialog: forwarding per protocol and link, and the program options.
    /// The DataContext is the ApplicationSettingsViewModel.
    /// </summary>
    public partial class ApplicationSettingsWindow : Window
    {
        /// <summary>
        /// Creates the window; Loaded runs the view model's loaded command.
        /// </summary>
        public ApplicationSettingsWindow()
        {
            InitializeComponent();

            this.Loaded += (s, e) => (this.DataContext as ApplicationSettingsViewModel)?.ApplicationSettingsWindowLoadedCommand.Execute(null);
        }

        /// <summary>
        /// Closes the window after Apply or Cancel; the bound command still runs.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
