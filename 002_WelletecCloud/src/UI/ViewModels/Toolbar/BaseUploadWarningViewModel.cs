/*
 * Base for upload-limit warning notifications. It exposes bindable header and content texts, a
 * Learn more command, and the daily and monthly upload limits as human-readable sizes. The command
 * is built in the constructor. The limit strings are filled only when the view model is activated,
 * and they are read from the upstream sync limits at that moment.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class BaseUploadWarningViewModel : BaseNotificationViewModel
    {
        public string HeaderText
        {
            get { return _headerText; }
            set { this.RaiseAndSetIfChanged(ref _headerText, value); }
        }

        public string ContentText
        {
            get { return _contentext; }
            set { this.RaiseAndSetIfChanged(ref _contentext, value); }
        }
        /// <summary>
        /// Null until OnActivated runs. The field is assigned directly, so no change notification
        /// is raised; the same holds for MonthlyUploadLimit.
        /// </summary>
        public string DailyUploadLimit
        {
            get { return _dailyUploadLimit; }
        }

        public string MonthlyUploadLimit
        {
            get { return _monthlyUploadLimit; }
        }

        public CommandItem LearnMoreCommand { get; private set; }

        private string _headerText;
        private string _contentext;

        private string _dailyUploadLimit;
        private string _monthlyUploadLimit;

        private readonly CommandItemManager _commandItemManager;
        private readonly IUpstreamSyncLimits _upstreamSyncLimits;

        public BaseUploadWarningViewModel(CommandItemManager commandItemManager, IUpstreamSyncLimits upstreamSyncLimits)
        {
            _commandItemManager = commandItemManager;
            _upstreamSyncLimits = upstreamSyncLimits;

            // Built once at construction, not on each activation.
            LearnMoreCommand = _commandItemManager.CreateLearnMoreCommand();
        }

        /// <summary>
        /// Formats a byte count with no decimal places, the same spaced format used for the monthly
        /// limit.
        /// </summary>
        public string UploadLimits(long databytes)
        {
            return ByteSizeHelper.HumanizeByte(DecimalPlaces.None, databytes);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Note: These are part of a contiguous string.  No spacing should be applied;
            //       We should use HumanieByte() as the string is showns int a separate field
            _dailyUploadLimit = ByteSizeHelper.HumanizeByteWithoutSpace(DecimalPlaces.None, _upstreamSyncLimits.DailyUploadLimit);
            // The monthly limit uses the spaced format, unlike the daily limit above it.
            _monthlyUploadLimit = ByteSizeHelper.HumanizeByte(DecimalPlaces.None, _upstreamSyncLimits.MonthlyUploadLimit);
        }
    }
}
