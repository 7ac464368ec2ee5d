/*
 * Extension methods that walk a tree of DirectoryViewModel nodes through their Files children and
 * return it as one flat, lazily evaluated sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Cloud.UI.ViewModels
{
    public static class DirectoryViewModelHelpers
    {
        /// <summary>
        /// Yields a whole level before descending into each node in turn; for nodes A and B with
        /// children A1 and B1, the order is A, B, A1, B1.
        /// </summary>
        public static IEnumerable<DirectoryViewModel> Flatten(this ICollection<DirectoryViewModel> nodes)
        {
            return nodes.Concat(nodes.SelectMany(node => Flatten(node.Files)));
        }

        public static IEnumerable<T> Flatten<T>(this ICollection<DirectoryViewModel> nodes, Func<DirectoryViewModel, T> selector)
        {
            return nodes.Select(selector).Concat(nodes.SelectMany(node => Flatten(node.Files, selector)));
        }

        /// <summary>
        /// The filter only drops non-matching nodes from the output; their descendants are still
        /// visited.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this ICollection<DirectoryViewModel> nodes, Predicate<DirectoryViewModel> filter, Func<DirectoryViewModel, T> selector)
        {
            return nodes.Where(x => filter(x)).Select(selector).Concat(nodes.SelectMany(node => Flatten(node.Files, filter, selector)));
        }

        /// <summary>
        /// Any stops at the first dirty node found, so the rest of the tree is not walked.
        /// </summary>
        public static bool AnyDirtyRecursive(this ICollection<DirectoryViewModel> nodes)
        {
            return nodes.Flatten(x => x.IsDirty, f => f).Any();
        }
    }
}
