using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Caliburn.Micro;
using Splat;

namespace ReactiveUI
{
    /// <summary>
    /// ReactiveObject that keeps track of the views attached to it (Caliburn's IViewAware) and calls
    /// <see cref="OnViewLoaded"/> once an attached view has loaded.
    /// </summary>
    public class ReactiveViewAware : ReactiveObject, IViewAware, IEnableLogger
    {
        /// <summary>
        /// The key a view is stored under when it is attached without a context.
        /// </summary>
        public static readonly object DefaultContext = new object();

        public ReactiveViewAware()
        {
            Views = new Dictionary<object, object>();
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <summary>
        /// The attached views, keyed by context.
        /// </summary>
        protected IDictionary<object, object> Views { get; }

        public bool IsNotifying { get; set; } = true;

        public void AttachView(object view, object context = null)
        {
            Views[context ?? DefaultContext] = view;

            if (view is FrameworkElement element)
            {
                if (element.IsLoaded)
                {
                    OnViewLoaded(view);
                }
                else
                {
                    RoutedEventHandler handler = null;
                    handler = (sender, args) =>
                    {
                        element.Loaded -= handler;
                        OnViewLoaded(view);
                    };
                    element.Loaded += handler;
                }
            }

            OnViewAttached(view, context);
            ViewAttached?.Invoke(this, new ViewAttachedEventArgs { View = view, Context = context });
        }

        public virtual object GetView(object context = null)
        {
            Views.TryGetValue(context ?? DefaultContext, out var view);
            return view ?? Views.Values.FirstOrDefault();
        }

        public void NotifyOfPropertyChange(string propertyName = null)
        {
            if (IsNotifying)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Assigns the value and raises a change notification if it differs; returns the value.
        /// </summary>
        protected TRet RaiseAndSetIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            return IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref backingField, newValue, propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            IReactiveObjectExtensions.RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Raises a change notification for every property.
        /// </summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }

        protected virtual void OnViewLoaded(object view)
        {
        }
    }
}
