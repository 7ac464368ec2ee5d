// Stand-in for the name conventions of Caliburn.Micro's view model binder (WPF platform part of Caliburn.Micro).
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// A button named after a public parameterless method of the view model calls that method
    /// when clicked, unless it has a command; a "Can" + name property of the view model, when
    /// there is one, drives the button's IsEnabled.
    /// </summary>
    internal static class ConventionBinder
    {
        public static void BindActions(object model, DependencyObject view)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(view).OfType<DependencyObject>())
            {
                BindActions(model, child);
            }

            if (view is not ButtonBase button || string.IsNullOrEmpty(button.Name) || button.Command != null)
            {
                return;
            }

            var method = model.GetType().GetMethod(button.Name, BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
            if (method == null)
            {
                return;
            }

            button.Click += async (s, e) =>
            {
                if (method.Invoke(model, null) is Task task)
                {
                    await task;
                }
            };

            var guard = model.GetType().GetProperty("Can" + button.Name, BindingFlags.Public | BindingFlags.Instance);
            if (guard != null && guard.PropertyType == typeof(bool))
            {
                button.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name) { Source = model, Mode = BindingMode.OneWay });
            }
        }
    }
}
