/*
 * Notification card shown when the daily upload limit is reached. Each notification recomputes
 * both texts from IUpstreamSyncLimits: the header embeds the limit formatted by ByteSizeHelper
 * with no decimal places, and the message is a fixed localized string. The Learn more command is
 * built once at construction by CommandItemManager.
 */
using Welletec.Cloud.Abstractions;
using ReactiveUI;
using Welletec.Cloud.UI.Localization;
using System.Reactive.Disposables;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class DailyThresholdViewModel : BaseNotificationViewModel
    {
        #region "Binders"

        public string DailyUploadLimitText
        {
            get => _dailyUploadLimitText;
            set => this.RaiseAndSetIfChanged(ref _dailyUploadLimitText, value);
        }
        string _dailyUploadLimitText;


        public string DailyUploadLimitMessage
        {
            get => _dailyUploadLimitMessage;
            set => this.RaiseAndSetIfChanged(ref _dailyUploadLimitMessage, value);
        }
        string _dailyUploadLimitMessage;

        public CommandItem LearnMoreCommand { get; private set; }
        #endregion

        readonly IUpstreamSyncLimits _upstreamSyncLimits;
        readonly CommandItemManager _commandItemManager;

        public DailyThresholdViewModel(CommandItemManager commandItemManager, IUpstreamSyncLimits upstreamSyncLimits)
        {
            _commandItemManager = commandItemManager;
            _upstreamSyncLimits = upstreamSyncLimits;
            LearnMoreCommand = _commandItemManager.CreateLearnMoreCommand();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated DailyThresholdViewModel");
            base.OnActivated(disposables);
        }

        public override void OnNotification(SysTrayToastNotification notification)
        {
            // The notification's own data is not read; the limit always comes from the injected
            // limits service at the moment the notification arrives, so a limit changed since the
            // previous notification is picked up here.
            var HumanizedDailyUploadLimitValue = ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.DailyUploadLimit);
            DailyUploadLimitText = string.Format(Strings.SystrayCompactMenuDailyThresholdHeaderText, HumanizedDailyUploadLimitValue);
            DailyUploadLimitMessage = Strings.ToolbarThresholdBreachedText;
        }
    }
}
