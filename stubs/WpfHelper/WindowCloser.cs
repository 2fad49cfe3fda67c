// Stand-in: working replacement of the maker's MVVM helper library (WpfHelper), windows-only part.
using System.Windows;

namespace WpfHelper.View
{
    /// <summary>
    /// Closes a window when the bound view model's CloseTrigger becomes true:
    /// <c>view:WindowCloser.CloseTrigger="{Binding CloseTrigger}"</c>.
    /// </summary>
    public static class WindowCloser
    {
        /// <summary>
        /// The attached property that a window binds to its view model's CloseTrigger.
        /// </summary>
        public static readonly DependencyProperty CloseTriggerProperty = DependencyProperty.RegisterAttached(
            "CloseTrigger", typeof(bool), typeof(WindowCloser), new PropertyMetadata(false, OnCloseTriggerChanged));

        /// <summary>
        /// Gets the attached value.
        /// </summary>
        public static bool GetCloseTrigger(DependencyObject target)
        {
            return (bool)target.GetValue(CloseTriggerProperty);
        }

        /// <summary>
        /// Sets the attached value.
        /// </summary>
        public static void SetCloseTrigger(DependencyObject target, bool value)
        {
            target.SetValue(CloseTriggerProperty, value);
        }

        /// <summary>
        /// Closes the window and takes the value back to false, so that the next true, raised
        /// when the window is shown again, closes it again.
        /// </summary>
        private static void OnCloseTriggerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && target is Window window)
            {
                window.Close();
                window.SetCurrentValue(CloseTriggerProperty, false);
            }
        }
    }
}
