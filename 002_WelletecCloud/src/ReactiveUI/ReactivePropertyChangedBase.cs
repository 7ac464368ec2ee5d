/*
 * Adapts a ReactiveUI ReactiveObject to Caliburn.Micro's INotifyPropertyChangedEx, so code written
 * against Caliburn's notification API raises ReactiveUI property changes. Each
 * NotifyOfPropertyChange overload ends in RaisePropertyChanged. Notification switching is
 * read-only here.
 */
using Caliburn.Micro;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ReactiveUI;
using System.Runtime.Serialization;

namespace ReactiveUI
{
    [DataContract]
    public class ReactivePropertyChangedBase : ReactiveObject, INotifyPropertyChangedEx
    {
        /// <summary>
        /// Reflects ReactiveObject's suppression state; setting it throws, so notifications can't
        /// be turned off through this property.
        /// </summary>
        public virtual bool IsNotifying
        {
            get
            {
                return AreChangeNotificationsEnabled();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }
        /// <summary>
        /// An empty property name tells WPF bindings that every property has changed.
        /// </summary>
        public virtual void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }
        /// <summary>
        /// Pulls the member name from a lambda such as () =&gt; Name, so the compiler checks the
        /// property name.
        /// </summary>
        public virtual void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            string propertyName = ExpressionExtensions.GetMemberInfo(property).Name;
            NotifyOfPropertyChange(propertyName);
        }
    }
}
