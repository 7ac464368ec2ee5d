/*
 * Base for feature flags: the initial IsEnabled is a bool read from the provider under the
 * concrete subclass's type name, and later changes made by subclasses raise a change notification.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models;

public abstract class FeatureValue : ReactiveObject, IFeatureValue
{
    protected FeatureValue(IFeatureValueProvider featureValueProvider)
    {
        FeatureValueProvider = featureValueProvider;
        _isEnabled = FeatureValueProvider.GetFeatureValue<bool>(GetType().Name);
    }

    public virtual bool IsEnabled 
    { 
        get => _isEnabled; 
        protected set => this.RaiseAndSetIfChanged(ref _isEnabled, value); 
    }

    protected IFeatureValueProvider FeatureValueProvider;

    private bool _isEnabled;
}
