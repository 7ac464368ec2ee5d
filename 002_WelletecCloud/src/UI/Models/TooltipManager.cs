/*
 * Runs a chain of first-run tooltips shown as positional modal dialogs over the toolbar. The
 * constructor builds the tooltip list, dropping the home tooltip when PWA is disabled, and picks
 * the current tooltip from the dismissals saved in user settings. ShowTooltip and OnNext walk the
 * chain, Done or DismissTooltip end it, and WaitForTooltipDismissal lets callers await that end
 * through a shared StateStepAwaiter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models
{
    public class TooltipManager
    {


        private readonly IWindowViewManager _vmWindowViewManager;

        private readonly UserSettings _settings;

        private readonly PwaFeature _pwaFeature;

        private readonly AppStatus _appStatus;

        private readonly StateStepAwaiter<bool> _tooltipAwaiter;

        /// <summary>
        /// Reassigned by LoadTooltips during construction; None means no tooltip is pending.
        /// </summary>
        private Tooltip _currentTooltip = Tooltip.None;

        public List<Tooltip> Tooltips { get; private set; }
        public TooltipManager(IWindowViewManager vmWindowViewManager, UserSettings settings, PwaFeature pwaFeature, AppStatus appStatus)
        {
            _vmWindowViewManager = vmWindowViewManager;
            _settings = settings;
            _pwaFeature = pwaFeature;
            _appStatus = appStatus;
            _tooltipAwaiter = new StateStepAwaiter<bool>();
            LoadTooltips();
        }

        public void ShowTooltip()
        {
            // With nothing pending, the call does nothing, not even showing the overlay.
            if (_currentTooltip != Tooltip.None)
            {
                _vmWindowViewManager.DisplayorHideOverlay<ToolbarViewModel>(true);
                ShowTooltip(_currentTooltip);
            }
        }

        public void OnNext()
        {
            // Follows the NextTooltip chain declared on Tooltip, from Home to FileIcon to
            // ContextMenu, showing each step as it becomes current.
            var next = _currentTooltip.NextTooltip;
            _currentTooltip = next;
            ShowTooltip(next);
        }

        public void Done()
        {
           // Done hides the overlay without saving; DismissTooltip saves but leaves the overlay as
           // it is. Both complete the awaiter step with true.
           _currentTooltip = Tooltip.None;
            SetTooltipDismissal();
            _vmWindowViewManager.DisplayorHideOverlay<ToolbarViewModel>(false);
        }

        public void ShowTooltip(Tooltip tooltip)
        {
            // Matched by name; None or any other name shows nothing.
            switch (tooltip.Name)
            {
                case nameof(Tooltip.HomeTooltipViewModel):
                    _vmWindowViewManager.DisplayPositionalModalDialog<ToolbarViewModel, HomeTooltipViewModel>(56, 44, _appStatus.LogInCancellationToken);
                    break;
                case nameof(Tooltip.FileIconTooltipViewModel):
                    _vmWindowViewManager.DisplayPositionalModalDialog<ToolbarViewModel, FileIconTooltipViewModel>(56, 44, _appStatus.LogInCancellationToken);
                    break;
                case nameof(Tooltip.ContextMenuTooltipViewModel):
                    _vmWindowViewManager.DisplayPositionalModalDialog<ToolbarViewModel, ContextMenuTooltipViewModel>(56, 60, _appStatus.LogInCancellationToken);
                    break;
            }
        }

        public void DismissTooltip()
        {
            _currentTooltip = Tooltip.None;
            SetTooltipDismissal();
            SaveDismissed();
        }

        public Task<bool> WaitForTooltipDismissal(CancellationToken ct)
        {
            // When nothing is pending, the task completes with false at once instead of waiting on
            // the awaiter.
            return _currentTooltip != Tooltip.None ? _tooltipAwaiter.GetStepAwaiter(ct) : Task.FromResult(false);
        }

        /// <summary>
        /// Marks current tooltip processing as complete.
        /// </summary>
        private void SetTooltipDismissal()
        {
            _tooltipAwaiter.SetStepComplete(true);
        }

        private void SaveDismissed()
        {
            // Stores the whole filtered list, not just the current tooltip, so every listed
            // tooltip counts as dismissed at the next load.
            _settings.DismissedTooltips = JsonConvertEx.SerializeObject(Tooltips, new EnumerationJsonConverter<Tooltip>());
        }

        private void LoadTooltips()
        {
            _currentTooltip = Tooltip.HomeTooltipViewModel;
            Tooltips = _currentTooltip.Tooltips.Where(t => t != Tooltip.None).ToList();
            FilterToolTips();
            if (string.IsNullOrEmpty(_settings.DismissedTooltips))
                return;
            var dismissedTooltips = JsonConvertEx.DeserializeObject<List<Tooltip>>(_settings.DismissedTooltips, new List<Tooltip>(), new EnumerationJsonConverter<Tooltip>());
            // The current tooltip becomes the last listed one not yet dismissed, or None when all
            // are dismissed; with no saved value it stays at the start set above.
            var nextTooltip = Tooltips.Where(a => !dismissedTooltips.Any(b => b == a)).LastOrDefault();
            _currentTooltip = nextTooltip ?? Tooltip.None;
        }

        /// <summary>
        /// Filters out tooltips.
        /// </summary>
        private void FilterToolTips()
        {
            if (!_pwaFeature.IsPwaEnabled)
            {
                // Without PWA, the chain starts at FileIconTooltipViewModel and the home tooltip
                // is dropped from the list.
                _currentTooltip = Tooltip.HomeTooltipViewModel.NextTooltip;
                Tooltips.Remove(Tooltip.HomeTooltipViewModel);
            }
        }
    }
}
