using System.Windows;
using WpfHelper.View;
using WpfHelper.Delegates;
using System.ComponentModel;
using System;
using System.Windows.Controls;

namespace prg1154_Motor_test_bench.View
{
    /// <summary>
    /// Interaction logic for gatewaysearchwindow.xaml
    /// </summary>
    public partial class GatewaySearchWindow : Window, IWindow
    {
        private BoolNullDelegate callback;
        private Nullable<bool> returnValue;
        public GatewaySearchWindow()
        {
            InitializeComponent();

            this.returnValue = null;
            this.Closing += this.GatewaySearchWindow_Closing;
        }

        /// <summary>
        /// Closing is cancelled and the window only hidden, so this singleton instance can be shown
        /// again; the callback, if one was given to Show, receives the DialogResult at that point.
        /// </summary>
        private void GatewaySearchWindow_Closing(object sender, CancelEventArgs e)
        {
            /* Cancel the closing event, because the object shall not be destroyed! */
            e.Cancel = true;

            /* We just hide the window and don't destroy it */
            this.Visibility = Visibility.Hidden;

            if (this.callback != null)
            {
                this.callback(this.DialogResult);
            }
        }
        #region IWindow Members
        public void Configure(params object[] args)
        {
        }

        public object GetResult()
        {
            return null;
        }

        /// <summary>
        /// The callback is kept until the next Show call replaces it, so a later close still
        /// reports to the last caller.
        /// </summary>
        public void Show(BoolNullDelegate callback)
        {
            this.callback = callback;
            // Dispatcher.Invoke lets callers on worker threads open the window, as the gateway
            // search command does from Task.Run.
            Dispatcher.Invoke(new Action(() =>
            {
                base.Show();
            }));
        }

        public new void Close()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                base.Close();
            }));
            
        }

        /// <summary>
        /// Runs the modal dialog on the UI thread and blocks the caller until it ends; returns the
        /// dialog result.
        /// </summary>
        public new Nullable<bool> ShowDialog()
        {
           Dispatcher.Invoke(new Action(() =>
           {
               returnValue = base.ShowDialog();
           }));
            return returnValue;
        }
        #endregion
    }
}
