using System;
using System.Reflection;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The program's texts (Strings) cannot be read on Linux: the resource manager loads the
    /// program's WPF assembly attributes. The classes that read them in their constructors (the
    /// settings window, the invite form, the sync progress service) are therefore not built here.
    /// </summary>
    [Collection("Locator")]
    public class UiRuleTests
    {
        private static AppDataContext NewAppDataContext()
        {
            // Settings stay in memory (no database), as before the user's store is loaded.
            var userSettings = new UserSettings(null);
            return new AppDataContext(userSettings, new AppStatus(), new ClientStatus(userSettings, ClientInfo.Instance),
                ClientInfo.Instance, null);
        }

        [Fact]
        public void RemainingTimeTextCountsWholeDaysAsHours()
        {
            var progressBar = new ProgressBarViewModel(null, new AppSettings());
            var text = typeof(ProgressBarViewModel).GetMethod("GetReadableTimeByMs", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal("25 hr 0 mins", text.Invoke(progressBar, new object[] { 25 * 3600.0 }));
            Assert.Equal("50 min 0 secs", text.Invoke(progressBar, new object[] { 50 * 60.0 }));
        }

        [Fact]
        public void AQueuedNotificationIsNewWhenItBecomesCurrentAndNotWhileItWaits()
        {
            var notifications = NewAppDataContext().ClientStatus.SysTrayNotifications;
            var first = SysTrayToastNotification.Create(SysTrayToastNotification.UpdateAvailable);
            var second = SysTrayToastNotification.Create(SysTrayToastNotification.RateYouExperience);
            first.IsQueued = second.IsQueued = true;

            Assert.True(notifications.Show(first));
            Assert.False(notifications.Show(second));
        }

        [Fact]
        public void TheFeedbackDateIsStoredInUtc()
        {
            var app = NewAppDataContext();
            // No window host: the date is kept without opening any window.
            var feedback = new FeedbackProvider(app, new UpdateSettings(new AppSettings(), ClientInfo.Instance), null,
                new ToolbarManager(null, null, null, null));

            feedback.SetFeedbackDateTrigger(FeedbackStatus.Dismissed);

            var stored = app.UserSettings.FeedbackDate;
            Assert.Equal(DateTimeKind.Utc, stored.Kind);
            Assert.True((DateTime.UtcNow - stored).Duration() < TimeSpan.FromMinutes(1));
        }
    }
}
