/*
 * Walks a visual tree depth-first and lazily yields every descendant of the requested type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Cloud.UI.Helpers
{
    public class VisualChildrenHelper
    {
        /// <summary>
        /// This method is used to find visual children of a container
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null root yields an empty sequence.
            if (depObj != null)
            {
                // The walk is lazy, so the tree is read while the caller iterates. A parent comes
                // before its own descendants, which come before the parent's next sibling; for
                // children A (holding A1) and B, the order is A, A1, B.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // Recursion below happens whether or not the child matches, so matches nested
                    // inside non-matching elements are found too.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
