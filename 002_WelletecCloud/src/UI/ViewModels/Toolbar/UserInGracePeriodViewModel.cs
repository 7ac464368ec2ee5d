/*
 * Card for a user whose plan was cancelled and is counting down to archiving. It reuses the base
 * See plans command under a Review plans label. It also adds a Download files button that closes
 * the toolbar, records a CancelledCard metrics event and opens Carriers.DownloadFilesUrl from
 * NetworkConfig.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class UserInGracePeriodViewModel : BaseUserPlansViewModel
    {
        readonly IStoragePlanProvider _storagePlanProvider;
        readonly ToolbarManager _toolbarManager;
        readonly IPlatform _platform;
        readonly NetworkConfig _networkConfig;

        public CommandItem DownloadFilesCommand { get; private set; }
        /// <summary>
        /// Computed on each read from DaysRemainingToArchive and raises no change notification, so
        /// it shows the value as of the moment the view reads it.
        /// </summary>
        public string PlanCancelledDesc => string.Format(Strings.ToolbarCloudCancelledText, _storagePlanProvider.DaysRemainingToArchive);

        public UserInGracePeriodViewModel(IStoragePlanProvider storagePlanProvider, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager,
                                          IPlatform platform, AppDataContext appDataContext, CommandItemActions commandItemActions) :
            base(vmWindowManager, commandItemActions)
        {
            _platform = platform;
            _storagePlanProvider = storagePlanProvider;
            _toolbarManager = toolbarManager;
            // Only the NetworkConfig reference present at construction is kept.
            _networkConfig = appDataContext.NetworkConfig;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("OnActivated UserInGracePeriodViewModel");
            base.OnActivated(disposables);

            // Must follow base.OnActivated, which creates a new SeePlansCommand on each
            // activation; a label set before that call would be lost.
            SeePlansCommand.DisplayName = Strings.ToolbarReviewPlansText;
            DownloadFilesCommand = new CommandItem("DownloadFiles", "Download files", OnDownloadFiles);
        }

        protected override void OnSeePlans()
        {
            base.OnSeePlans();

            // Recorded once base.OnSeePlans reaches its first await, not after the plans action
            // completes.
            this.CreateSingleEventInfo(MetricsEvent.CancelledCard, (MetricsEventProperties.ACTION, Constants.SEE_PLANS));
        }

        void OnDownloadFiles()
        {
            _toolbarManager.CloseToolbar();
            this.CreateSingleEventInfo(MetricsEvent.CancelledCard, (MetricsEventProperties.ACTION, Constants.DOWNLOAD_FILES));

            _platform.OpenWebPage(_networkConfig.Carriers.DownloadFilesUrl);
        }

    }

}
