// Stand-in for Microsoft.Xaml.Behaviors.TriggerAction and TriggerActionCollection (Microsoft.Xaml.Behaviors.Wpf package).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// What a trigger does when it fires. A Freezable, like Behavior, so bindings on it resolve
    /// against the element the trigger is declared on.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject) => AssociatedObject = dependencyObject;

        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
        }
    }

    /// <summary>The actions of one trigger.</summary>
    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
