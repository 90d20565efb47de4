/*
 * Attached property that lets a view model binding set a Window's DialogResult. When the attached
 * value changes on a Window, the callback copies it into Window.DialogResult, which in WPF closes
 * a window opened with ShowDialog.
 */
using System.Windows;

namespace ConfigurationManager.MVVM
{
    public static class DialogResultSetter
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogResultSetter),
                new PropertyMetadata(DialogResultChanged));
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        private static void DialogResultChanged(
                    DependencyObject d,
                    DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not Windows are ignored, and the callback only fires on a real
            // change, so setting the same value twice does nothing.
            var window = d as Window;
            if (window != null)
                window.DialogResult = e.NewValue as bool?;
        }
    }
}
