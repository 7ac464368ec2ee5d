using System.Collections.Generic;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// this class is used to hold object and next link tooltip object..
    /// </summary>
    /// <seealso cref="Enumeration" />
    public class Tooltip : Enumeration
    {
        protected Tooltip(int id, string name) : base(id, name) { }

        protected Tooltip(int id, string name, Tooltip next) : base(id, name) { NextTooltip = next; }

        /// <summary>
        /// The chain runs Home, then FileIcon, then ContextMenu, and ends with a null NextTooltip.
        /// The ids are what serialization compares, so they must stay unique and stable.
        /// </summary>
        public static readonly Tooltip None = new Tooltip(0, nameof(None));
        public static readonly Tooltip ContextMenuTooltipViewModel = new Tooltip(1, nameof(ContextMenuTooltipViewModel));
        public static readonly Tooltip FileIconTooltipViewModel = new Tooltip(2, nameof(FileIconTooltipViewModel), ContextMenuTooltipViewModel);
        public static readonly Tooltip HomeTooltipViewModel = new Tooltip(3, nameof(HomeTooltipViewModel), FileIconTooltipViewModel);

        /// <summary>
        /// Gets all tooltips.
        /// </summary>
        /// <value>The tooltips.</value>
        public IReadOnlyList<Tooltip> Tooltips => GetValues<Tooltip>();

        /// <summary>
        /// Gets or sets the next tooltip.
        /// </summary>
        /// <value>The next tooltip.</value>
        public Tooltip NextTooltip { get; set; }
    }
}
