/*
 * Lets the user move the containing window by pressing the left mouse button on the attached
 * element. If no window is found when the behavior attaches, no handler is hooked.
 */
using System.Windows;
using System.Windows.Input;

namespace Welletec.Cloud.UI.Common.Behaviors;

public class DraggableBehavior : BehaviorBase<FrameworkElement>
{
    protected Window ParentWindow { get; private set; } = null!;



    protected override void OnAttached()
    {
		base.OnAttached();

        if ((ParentWindow = Window.GetWindow(AssociatedObject)) is null)
        {
            return;
        }

		AssociatedObject.MouseDown += AssociatedObject_MouseDown;
	}



    protected override void OnDetaching()
    {
		base.OnDetaching();

		AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
	}



    protected override void Uninitialize()
    {
        base.Uninitialize();

        AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
    }

    void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs ea)
    {
        if (ea.ChangedButton != MouseButton.Left)
        {
            return;
        }

        ParentWindow.DragMove();
        // DragMove runs until the button is released, and marking the press handled keeps parent
        // elements from also reacting to it.
        ea.Handled = true;
    }
}
