using System.Windows;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Base of an attached property named "Value" of type <typeparamref name="TProperty"/>, owned by
    /// <typeparamref name="TParent"/>; a change calls <see cref="OnValueChanged"/> on the parent's
    /// single instance.
    /// </summary>
    public abstract class BaseAttachedProperty<TParent, TProperty>
        where TParent : BaseAttachedProperty<TParent, TProperty>, new()
    {
        public static TParent Instance { get; } = new TParent();

        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value",
            typeof(TProperty),
            typeof(BaseAttachedProperty<TParent, TProperty>),
            new UIPropertyMetadata(default(TProperty), OnValuePropertyChanged));

        public virtual void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Instance.OnValueChanged(d, e);
        }
    }
}
