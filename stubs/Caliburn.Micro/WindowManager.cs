// Stand-in for Caliburn.Micro's WindowManager (WPF platform part of Caliburn.Micro).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds the view of a view model by name, binds it, wraps it in a window when it is not one,
    /// and activates, deactivates and closes the view model together with its window.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = await CreateWindowAsync(rootModel, false, context, settings);
            window.Show();
        }

        protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel);
            var window = EnsureWindow(rootModel, view, isDialog);
            GeneratedView.SetIsDialog(window, isDialog);

            window.DataContext = rootModel;
            Bind(rootModel, view, context);

            if (rootModel is IHaveDisplayName && GeneratedView.GetIsGenerated(window))
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.TwoWay });
            }

            ApplySettings(window, settings);

            var conductor = new WindowConductor(rootModel, window);
            await conductor.InitialiseAsync();
            return window;
        }

        /// <summary>
        /// A view that is a Window is used as it is; any other view becomes the content of a new,
        /// generated window. A dialog gets the active window as owner.
        /// </summary>
        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            if (view is Window window)
            {
                var owner = InferOwnerOf(window);
                if (isDialog && owner != null && window.Owner == null)
                {
                    window.Owner = owner;
                }
                return window;
            }

            window = new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            GeneratedView.SetIsGenerated(window, true);

            var inferredOwner = InferOwnerOf(window);
            if (inferredOwner != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = inferredOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return window;
        }

        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            active ??= application.MainWindow != null && PresentationSource.FromVisual(application.MainWindow) != null ? application.MainWindow : null;
            return active == window ? null : active;
        }

        private static void Bind(object model, object view, object context)
        {
            ConventionBinder.Bind(model, view, context);
        }

        /// <summary>
        /// Each entry sets the target's public property of that name; a string value is converted
        /// to the property's type. Names that are not properties of the target are skipped.
        /// </summary>
        private static void ApplySettings(object target, IDictionary<string, object> settings)
        {
            if (settings == null)
            {
                return;
            }

            var type = target.GetType();
            foreach (var pair in settings)
            {
                var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }

                var value = pair.Value;
                if (value is string text && property.PropertyType != typeof(string))
                {
                    value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
                }

                property.SetValue(target, value);
            }
        }
    }
}
