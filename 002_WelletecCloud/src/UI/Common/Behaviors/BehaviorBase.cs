using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Cloud.UI.Common.Behaviors
{
    /// <summary>
    /// Behavior that tells its subclass when the element loads and unloads, and calls
    /// <see cref="Uninitialize"/> when the application shuts down so handlers are released even if
    /// the behavior is never detached.
    /// </summary>
    public abstract class BehaviorBase<T> : Behavior<T>
        where T : FrameworkElement
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
            AssociatedObject.Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
            if (AssociatedObject.IsLoaded)
            {
                OnAssociatedObjectLoaded();
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            AssociatedObject.Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;
        }

        protected virtual void OnAssociatedObjectLoaded()
        {
        }

        protected virtual void OnAssociatedObjectUnloaded()
        {
        }

        /// <summary>
        /// Releases what the behavior holds on the element.
        /// </summary>
        protected virtual void Uninitialize()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            AssociatedObject.Dispatcher.ShutdownStarted -= OnDispatcherShutdownStarted;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            OnAssociatedObjectLoaded();
        }

        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            OnAssociatedObjectUnloaded();
        }

        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            Uninitialize();
        }
    }
}
