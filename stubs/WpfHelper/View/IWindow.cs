// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), called members only.
using WpfHelper.Delegates;

namespace WpfHelper.View
{
    /// <summary>
    /// A window that a view model can open without knowing the view.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Hands arguments to the window before it is shown.
        /// </summary>
        void Configure(params object[] args);

        /// <summary>
        /// The window's result after it closed.
        /// </summary>
        object GetResult();

        /// <summary>
        /// Shows the window without blocking; callback receives the dialog result on close.
        /// </summary>
        void Show(BoolNullDelegate callback);

        /// <summary>
        /// Shows the window and blocks until it closes.
        /// </summary>
        bool? ShowDialog();
    }
}
