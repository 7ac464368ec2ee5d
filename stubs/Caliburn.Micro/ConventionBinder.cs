// Stand-in for the name conventions of Caliburn.Micro's view model binder (WPF platform part of Caliburn.Micro).
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// A button named after a public parameterless method of the view model calls that method
    /// when clicked, unless it has a command; a "Can" + name property of the view model, when
    /// there is one, drives the button's IsEnabled. A content control named after a public
    /// property of the view model shows the located, bound view of that property's value, and
    /// follows the property when it changes (a conductor's ActiveItem, for one).
    /// </summary>
    internal static class ConventionBinder
    {
        private static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(ConventionBinder), new PropertyMetadata(null, OnModelChanged));

        /// <summary>
        /// Sets the view's data context to the model, applies the conventions and attaches the
        /// view to the model.
        /// </summary>
        public static void Bind(object model, object view, object context)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = model;
                BindActions(model, element);
                BindContent(model, element);
            }

            if (model is IViewAware viewAware)
            {
                viewAware.AttachView(view, context);
            }
        }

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

        /// <summary>
        /// Runs after the actions are bound, so the views placed here keep their own models'
        /// actions. A control whose content is already set or bound is left as it is.
        /// </summary>
        private static void BindContent(object model, DependencyObject view)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(view).OfType<DependencyObject>().ToList())
            {
                BindContent(model, child);
            }

            if (view is not ContentControl control || control is ButtonBase || control is Window || string.IsNullOrEmpty(control.Name)
                || control.ReadLocalValue(ContentControl.ContentProperty) != DependencyProperty.UnsetValue)
            {
                return;
            }

            var property = model.GetType().GetProperty(control.Name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                control.SetBinding(ModelProperty, new Binding(property.Name) { Source = model, Mode = BindingMode.OneWay });
            }
        }

        private static void OnModelChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            object view = null;
            if (e.NewValue != null)
            {
                view = ViewLocator.LocateForModel(e.NewValue);
                Bind(e.NewValue, view, null);
            }

            ((ContentControl)target).Content = view;
        }
    }
}
