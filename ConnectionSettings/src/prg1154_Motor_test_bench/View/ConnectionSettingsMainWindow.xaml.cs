/*
 * Makes the connection-settings main window reusable: closing it only hides it, and when it loads
 * it runs the RootViewModel's load command. Of the IWindow members, only ShowDialog is supported.
 * It runs the modal dialog through the window's Dispatcher, so callers on any thread can open the
 * window and wait for its result.
 */
using System.Windows;
using WpfHelper.View;
using WpfHelper.Delegates;
using System.ComponentModel;
using System;
using System.Windows.Threading;

namespace prg1154_Motor_test_bench.View
{
    /// <summary>
    /// Interaction logic for ConnectionSettingsMainWindow.xaml
    /// </summary>
    public partial class ConnectionSettingsMainWindow : Window, IWindow
    {
        private BoolNullDelegate callback;
        
        public ConnectionSettingsMainWindow()
        {
            InitializeComponent();
            // The null-conditional skips the command when DataContext is not a RootViewModel; the
            // ConnectionSettings constructor assigns it right after resolving the window, before
            // it can load.
            this.Loaded += (sender, e) => (this.DataContext as ConnectionSettings.ViewModel.RootViewModel)?.OnLoadCommand.Execute(null);

            callback = null;
            this.Closing += this.ConnectionSettingsMainWindow_Closing;
        }

        private void ConnectionSettingsMainWindow_Closing(object sender, CancelEventArgs e)
        {
            /* Cancel the closing event, because the object shall not be destroyed! */
            e.Cancel = true;

            /* We just hide the window and don't destroy it */
            this.Visibility = Visibility.Hidden;
            
            // callback is only ever assigned null in this class because Show(callback) throws, so
            // this branch passes no result on.
            if (this.callback != null)
              {
                this.callback(this.DialogResult);
            }  
        }

        public void Configure(params object[] args)
        {
            throw new NotSupportedException();
        }

        public object GetResult()
        {
            throw new NotSupportedException();
        }

        public void Show(BoolNullDelegate callback)
        {
            throw new NotSupportedException();
        }

        public Nullable<bool> ShowDialog()
        {
            return this.Dispatcher.Invoke<bool?>(() =>
            {
                return base.ShowDialog();
            });
        }
    }
}
