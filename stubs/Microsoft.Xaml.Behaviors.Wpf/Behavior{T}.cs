// Stand-in for Microsoft.Xaml.Behaviors.Behavior<T> (Microsoft.Xaml.Behaviors.Wpf package).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behavior for elements of type T; AssociatedObject is the element it is attached to.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
