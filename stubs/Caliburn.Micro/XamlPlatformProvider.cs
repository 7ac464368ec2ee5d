// Stand-in for Caliburn.Micro's WPF platform provider (WPF platform part of Caliburn.Micro).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs work on the WPF dispatcher, raises view-loaded callbacks and closes a screen's windows.
    /// </summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public XamlPlatformProvider()
        {
            _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public virtual bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public virtual bool PropertyChangeNotificationsOnUIThread => true;

        public virtual void BeginOnUIThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public virtual Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public virtual void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// For a window the window manager generated around a view, the view inside it.
        /// </summary>
        public virtual object GetFirstNonGeneratedView(object view)
        {
            if (view is ContentControl control && GeneratedView.GetIsGenerated(control))
            {
                return control.Content;
            }

            return view;
        }

        public virtual void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }

            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public virtual void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
            {
                return;
            }

            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes each view's window: the view itself when it is a Window, or the generated window
        /// around it. A dialog is closed through its DialogResult when one is given.
        /// </summary>
        public virtual Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                foreach (var view in views)
                {
                    var window = view as Window;
                    if (window == null && view is DependencyObject element && Window.GetWindow(element) is Window parent && GeneratedView.GetIsGenerated(parent))
                    {
                        window = parent;
                    }

                    if (window == null)
                    {
                        continue;
                    }

                    if (dialogResult != null && GeneratedView.GetIsDialog(window))
                    {
                        window.DialogResult = dialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                }

                return Task.CompletedTask;
            };
        }
    }
}
