using System;
using System.Threading.Tasks;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// Tray notices reach the toolbar slot whose view model shows them, through the toolbar's own
    /// content manager and content view model as the program's container builds them.
    /// </summary>
    [Collection("Locator")]
    public class NoticeRoutingTests
    {
        [Fact]
        public async Task EachNoticeReachesTheSlotWhoseViewModelShowsIt()
        {
            TestSessions.BuildContainer();
            var notices = Locator.Current.GetService<ClientStatus>().SysTrayNotifications;
            var toolbar = Locator.Current.GetService<ToolbarContentManager>();
            // The main content is showing, so each slot shows only its own notices.
            var content = Assert.IsType<ContentViewModel>(toolbar.Content);
            content.Activator.Activate();

            notices.Show(SysTrayToastNotification.MandatoryUpdate);
            await TestSessions.WaitFor(() => content.TopNotificationViewModel is MandatoryUpdateAvailableViewModel);
            notices.Remove(SysTrayToastNotification.MandatoryUpdate);

            foreach (var (notice, shown) in new (SysTrayToastNotification, Type)[]
            {
                (SysTrayToastNotification.DailyUploadLimitWarning, typeof(UploadWarningViewModel)),
                (SysTrayToastNotification.MonthlyUploadLimitWarning, typeof(UploadWarningViewModel)),
                (SysTrayToastNotification.MonthlyUploadLimitBreached, typeof(MonthlyUploadLimitBreachedViewModel)),
                (SysTrayToastNotification.FileConflict, typeof(FileConflictViewModel)),
                (SysTrayToastNotification.StorageTabErrorNotification, typeof(StorageTabErrorNotificationViewModel)),
                (SysTrayToastNotification.FiosUserChangePlanNotification, typeof(FiosUserChangedPlanViewModel)),
                (SysTrayToastNotification.BacktrackComplete, typeof(BacktrackNotificationViewModel)),
                (SysTrayToastNotification.BacktrackFailed, typeof(BacktrackNotificationViewModel)),
                (SysTrayToastNotification.DownAllInProgress, typeof(DownloadProgressViewModel)),
                (SysTrayToastNotification.DownloadComplete, typeof(DownloadCompleteViewModel)),
                (SysTrayToastNotification.DownloadFailed, typeof(DownloadFailedViewModel)),
                (SysTrayToastNotification.DownAllCancelled, typeof(DownloadCancelViewModel)),
            })
            {
                notices.Show(notice);
                await TestSessions.WaitFor(() => shown.IsInstanceOfType(toolbar.BottomNotification));
                notices.Remove(notice);
                await TestSessions.WaitFor(() => toolbar.BottomNotification is EmptyViewModel);
            }
        }
    }
}
