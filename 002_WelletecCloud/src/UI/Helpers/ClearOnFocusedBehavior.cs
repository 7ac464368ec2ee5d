/*
 * Clears a TextBox's text every time it receives focus, attached as a XAML behavior.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows;

namespace Welletec.Cloud.UI.Helpers
{
    public class ClearOnFocusedBehavior: Behavior<TextBox>
    {
        #region Fields

        /// <summary>
        /// The handler is kept in a field so OnDetaching can remove the same delegate instance; its
        /// sender is the TextBox it was attached to.
        /// </summary>
        private readonly RoutedEventHandler _onGotFocusHandler = (o, e) =>
        {
            ((TextBox)o).Text = string.Empty;
        };

        #endregion

        #region Overrides

        protected override void OnAttached()
        {
            AssociatedObject.GotFocus += _onGotFocusHandler;
        }

        /// <summary>
        /// Unsubscribing here stops the behavior from clearing text after it is detached.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.GotFocus -= _onGotFocusHandler;
        }

        #endregion
    }
}
