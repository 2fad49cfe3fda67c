/*
 * Abstracts a connection-settings window that callers can size, show, hide or open modally.
 */
using System.Windows;

namespace CanopenTunnel.View
{
    public interface IConnectionSettings
    {
        double Width { get; set; }
        double Height { get; set; }
        void Show();
        void Hide();
        bool? ShowDialog();
        bool? ShowDialogOnOwnerLocation();
    }
}
