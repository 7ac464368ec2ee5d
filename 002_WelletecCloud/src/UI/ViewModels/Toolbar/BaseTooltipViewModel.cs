/*
 * Shared behaviour for tooltip view models: Next advances the TooltipManager sequence, Skip ends
 * it, and any deactivation not caused by Next dismisses the tooltip.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class BaseTooltipViewModel : BaseToolbarViewModel, IToolbarChildViewModel
    {
        protected readonly TooltipManager _tooltipManager;

        /// <summary>
        /// Raised just before a Next-driven close so OnDeactivate can tell that close apart from
        /// others; OnDeactivate clears it again.
        /// </summary>
        public bool IsDeactivated = false;

        public CommandItem NextCommand { get; private set; }
        public CommandItem SkipCommand { get; private set; }

        public BaseTooltipViewModel(TooltipManager tooltipManager)
        {
            _tooltipManager = tooltipManager;

            NextCommand = new CommandItem("Next", Strings.HomeTooltipNextCommmandText, OnNext);
            SkipCommand = new CommandItem("Skip", Strings.OnboardingButtonSkip, OnSkip);
        }

        protected virtual void OnNext()
        {
            // Must be set before TryCloseAsync, because the deactivation that close triggers may
            // run during that call. The returned task is not awaited, so the manager is advanced
            // right away.
            IsDeactivated = true;
            TryCloseAsync(false);
            _tooltipManager.OnNext();
        }

        protected override void OnDeactivate(bool close)
        {
            if (IsDeactivated)
            {
                IsDeactivated = false;
                return;
            }
            _tooltipManager.DismissTooltip();
        }

        void OnSkip()
        {
            _tooltipManager.Done();
            TryCloseAsync(false);
        }
    }
}
