/*
 * Context menu tooltip whose Ok button ends the whole tooltip sequence and closes the tooltip.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class ContextMenuTooltipViewModel : BaseTooltipViewModel
    {
        public CommandItem OkCommand { get; private set; }

        public ContextMenuTooltipViewModel(TooltipManager tooltipManager) : base(tooltipManager)
        {
            OkCommand = new CommandItem("Ok", Strings.ContextMenuTooltipOkCommmandText, OnOk);
        }

        void OnOk()
        {
            // Same order as Skip: the manager is told Done before the close, and IsDeactivated
            // stays false.
            _tooltipManager.Done();
            TryCloseAsync(false);
        }
    }
}
