// Stand-in for Microsoft.Xaml.Behaviors.TriggerBase, EventTrigger and TriggerCollection (Microsoft.Xaml.Behaviors.Wpf package).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Runs its actions when it fires (XAML: &lt;i:Interaction.Triggers&gt;).</summary>
    [System.Windows.Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            // Held as a property value so the actions get this trigger's (the element's) binding context.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        internal void Attach(DependencyObject dependencyObject)
        {
            foreach (var action in Actions)
            {
                action.Attach(dependencyObject);
            }

            OnAttached(dependencyObject);
        }

        protected abstract void OnAttached(DependencyObject dependencyObject);

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>Fires on the element's event named by <see cref="EventName"/>.</summary>
    public class EventTrigger : TriggerBase
    {
        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached(DependencyObject dependencyObject)
        {
            var eventInfo = dependencyObject.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{dependencyObject.GetType().Name} has no event {EventName}.");
            var handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            eventInfo.AddEventHandler(dependencyObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e) => InvokeActions(e);
    }

    /// <summary>The triggers of one element: each is attached to it as it is added.</summary>
    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private DependencyObject _associatedObject;

        internal TriggerCollection()
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (_associatedObject != null && e.NewItems != null)
                {
                    foreach (TriggerBase trigger in e.NewItems)
                    {
                        trigger.Attach(_associatedObject);
                    }
                }
            };
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            foreach (var trigger in this)
            {
                trigger.Attach(dependencyObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
