// Stand-in for the attached view flags of Caliburn.Micro's WPF platform part.
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Marks windows the window manager generated around a non-window view, and windows shown as
    /// dialogs.
    /// </summary>
    internal static class GeneratedView
    {
        public static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(GeneratedView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(GeneratedView), new PropertyMetadata(false));

        public static bool GetIsGenerated(DependencyObject element) => (bool)element.GetValue(IsGeneratedProperty);

        public static void SetIsGenerated(DependencyObject element, bool value) => element.SetValue(IsGeneratedProperty, value);

        public static bool GetIsDialog(DependencyObject element) => (bool)element.GetValue(IsDialogProperty);

        public static void SetIsDialog(DependencyObject element, bool value) => element.SetValue(IsDialogProperty, value);
    }
}
