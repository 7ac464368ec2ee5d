/*
 * Makes an Image re-read its bound Source whenever the system high-contrast setting changes. The
 * static event is joined on Loaded and left on Unloaded, so it does not hold an unloaded image.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Common.Behaviors;

public class HighContrastImageReloadBehavior : BehaviorBase<Image>
{
	protected override void OnAssociatedObjectLoaded()
	{
		SystemParameters.StaticPropertyChanged += OnSystemParametersStaticPropertyChanged;
		base.OnAssociatedObjectLoaded();
	}

	protected override void OnAssociatedObjectUnloaded()
	{
		SystemParameters.StaticPropertyChanged -= OnSystemParametersStaticPropertyChanged;
		base.OnAssociatedObjectUnloaded();
	}

	private void OnSystemParametersStaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == SystemParameters.HighContrastKey.ToString())
		{
			// If Source is not bound, this yields null and nothing happens.
			AssociatedObject.GetBindingExpression(Image.SourceProperty)?.UpdateTarget();
		}
	}
}
