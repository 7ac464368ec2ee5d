/*
 * Decides whether the non-mandatory "update available" card is shown, and persists the user's
 * dismissals. A reactive pipeline re-evaluates visibility whenever the update flags or
 * DismissTrigger change. The decision combines those flags with three date/version strings kept in
 * JsonUpdateSettings, which is saved on every property set. Dates are stored as invariant
 * "MM/dd/yyyy" strings. A card left showing for more than two days is auto-dismissed. A dismissed
 * card for the same installer version reappears only 8 or 9 days after the recorded dismiss date.
 * A newer installer version clears the dismissal.
 */
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Globalization;
using System.Reactive.Concurrency;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Net;

namespace Welletec.Cloud.UI.ViewModels.SysTray.Update
{
    public class UpdateAvailableViewModel : ReactiveObject, IDisposable, IEnableLogger
    {
        readonly InstallerDownloader _installerDownloader;
        readonly UpdateSettings _updateSettings;
        readonly UpdateStatesManager _updateStates;
        readonly UpdateMetrics _updateMetrics;
        /// <summary>
        /// Loaded once in the constructor; every setter below writes through to it and saves the
        /// whole settings object immediately.
        /// </summary>
        private readonly JsonUpdateSettings JsonUpdateSettings;
        readonly ObservableAsPropertyHelper<bool> _showUpdateAvailable;


        public bool ShowUpdateAvailable => _showUpdateAvailable.Value;


        public string UpdateCancelledVersion
        {
            get =>
              JsonUpdateSettings.UpdateCancelledVersion;

            set
            {
                JsonUpdateSettings.UpdateCancelledVersion = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        public string UpdateCancelledDate
        {
            get
                { return JsonUpdateSettings.UpdateCancelledDate;
                }

            set
            {
                JsonUpdateSettings.UpdateCancelledDate = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }

        public string NewUpdateAvailableDate
        {
            get
                    => JsonUpdateSettings.NewUpdateAvailableDate;
                
            set
            {

                JsonUpdateSettings.NewUpdateAvailableDate = value;
                JsonSettingsManager.SaveSettings(JsonUpdateSettings);
            }
        }
        /// <summary>
        /// Carries no meaning of its own; incrementing it makes the WhenAnyValue pipeline re-run so
        /// that visibility is recomputed after a dismissal.
        /// </summary>
        int _dismissTrigger;
        public int DismissTrigger
        {
            get => _dismissTrigger;
            set => this.RaiseAndSetIfChanged(ref _dismissTrigger, value);
        }

        readonly CompositeDisposable _subscriptions = new();

        public UpdateAvailableViewModel(
            InstallerDownloader installerDownloader,
            UpdateSettings updateSettings,
            UpdateStatesManager updateStates,
            UpdateMetrics updateMetrics
            )
        {
            JsonUpdateSettings = (JsonSettingsManager.LoadSettings(typeof(JsonUpdateSettings)) as JsonUpdateSettings)!;
            _installerDownloader = installerDownloader;
            _updateSettings = updateSettings;
            _updateStates = updateStates;
            _updateMetrics = updateMetrics;

            // Any change to the four state flags or to DismissTrigger recomputes
            // ShowUpdateAvailable. Evaluation can write settings and dismiss the card, so it is
            // not a pure read.
            this.WhenAnyValue(
                    x => x._updateStates.IsUpdateAvailable,
                    x => x._updateStates.IsMandatoryUpdateAvailable,
                    x => x._updateStates.IsUpdateFailed,
                    x => x.DismissTrigger,
                    x => x._updateStates.IsCheckDoneForNewUpdateAndMandatoryUpdate,
                    (isUpdateAvailable, isMandatoryUpdateAvailable, isUpdateFailed, trigger, isCheckDoneForNewUpdateAndMandatoryUpdate) =>
                            ShouldDisplayMandatoryCard(isUpdateAvailable, isMandatoryUpdateAvailable, isUpdateFailed, trigger, isCheckDoneForNewUpdateAndMandatoryUpdate))
                .ToProperty(this, x => x.ShowUpdateAvailable, out _showUpdateAvailable)
                .DisposeWith(_subscriptions);
        }

        private bool ShouldDisplayMandatoryCard(
            bool isUpdateAvailable, bool isMandatoryUpdateAvailable, bool isUpdateFailed, int trigger, bool isCheckDoneForNewUpdateAndMandatoryUpdate)
        {
            // The card is only considered for a non-mandatory, non-silent update that has not
            // failed and whose failure was not dismissed; every other combination hides it without
            // touching the stored dates.
            if (isUpdateAvailable && !isMandatoryUpdateAvailable && !_updateSettings.IsSilentAutoUpdateEnabled && !isUpdateFailed && !_updateStates.IsFailedUpdateDismissed)
            {
                bool ShouldShowUpdateAvailable = CheckTimeToShowNormalUpdate();
                // The visibility metric is published only once the check for new and mandatory
                // updates has completed, so early evaluations show or hide the card silently.
                if (ShouldShowUpdateAvailable && isCheckDoneForNewUpdateAndMandatoryUpdate)
                {
                    _updateMetrics.PublishUpdateCardVisibility("available");
                }
                this.Log().Info($"{nameof(UpdateAvailableViewModel)} | ShouldShowUpdateAvailable:{ShouldShowUpdateAvailable}"); ;
                this.Log().Info($"{nameof(UpdateAvailableViewModel)} | CancelledVersion:{UpdateCancelledVersion}, CancelledDate:{UpdateCancelledDate}, AvailableDate:{NewUpdateAvailableDate}"); ;
                return ShouldShowUpdateAvailable;
            }
            else
                return false;
        }

        /// <summary>
        /// Manual dismissal records today as the dismiss date. Auto dismissal records the
        /// first-shown date plus 3 days instead: a card first shown on day D and auto-dismissed on
        /// D+3 gets D+3. In both cases the latest installer version is stored as cancelled and the
        /// first-shown date is cleared.
        /// </summary>
        public void CardDismissed(bool isAuto)
        {
            string dismissDate = TodayDateString();
            if (isAuto && TryParseDate(NewUpdateAvailableDate, out DateTime orgDate))
            {
                dismissDate = orgDate.Date.AddDays(3).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }
            UpdateCancelledDate = dismissDate;
            UpdateCancelledVersion = _installerDownloader.GetLatestInstaller().Item2.ToString();
            NewUpdateAvailableDate = null;
            // Bumping the trigger feeds back into the visibility pipeline, which then evaluates
            // the cleared state.
            DismissTrigger++;
        }

        /// <summary>
        /// Example: first shown on day D. Days D to D+2 return true. On D+3 the difference is 3,
        /// which is more than 2, so the card is auto-dismissed and hidden. If the stored date
        /// cannot be parsed, it is reset to today and the card shows.
        /// </summary>
        internal bool CheckTimeToShowNormalUpdate()
        {

           if ( !String.IsNullOrEmpty(NewUpdateAvailableDate))
            {
                TimeSpan daysDiff;
                if(TryParseDate(NewUpdateAvailableDate, out DateTime createdDate))
                {
                    daysDiff = DateTime.Now.Date.Subtract(createdDate.Date);
                }
                else
                {
                    NewUpdateAvailableDate = TodayDateString();
                    return true;
                }
                if( daysDiff.Days > 2 ) 
                {
                    CardDismissed(true); // we had added logic here [ CardDismissed (isAuto =  true) ] so that we can dismiss the card automatically after
                                        // 3 days duration of issuing .
                    return false;
                }
            }

            // A latest installer version that differs from the cancelled one wipes the dismissal
            // and starts a new first-shown date if none is stored, so the checks below then see
            // the version as not cancelled.
            if (!UpdateCancelledVersion.Equals(_installerDownloader.GetLatestInstaller().Item2.ToString()))
            {
                UpdateCancelledVersion = String.Empty;
                UpdateCancelledDate = null;
                if (String.IsNullOrEmpty(NewUpdateAvailableDate) )
                {
                    NewUpdateAvailableDate = TodayDateString() ;
                }
            }
   
            if (!CheckThisVersionAlreadyCancelled() || CheckIsToday7Or8DaysAfterDismiss())
            {
                return true;
            }

            return false;
        }

        private bool CheckThisVersionAlreadyCancelled()
        {
           return UpdateCancelledVersion.Equals(_installerDownloader.GetLatestInstaller().Item2.ToString());
        }

        /// <summary>
        /// Counts days from the stored dismiss date. A missing or unparsable date shows the card,
        /// and an unparsable one is reset to today. A difference of 0 or more than 9 resets the
        /// date to today and hides the card. Within 1 to 9, the modulo tests are true only for 8
        /// and 9. So a dismiss on day D shows the card again on D+8 and D+9, and keeps it hidden on
        /// D+1 to D+7.
        /// </summary>
        private bool CheckIsToday7Or8DaysAfterDismiss()
        {
            if (String.IsNullOrEmpty(UpdateCancelledDate))
            {
                return true;
            }
            TimeSpan daysDiff;
            if( TryParseDate(UpdateCancelledDate, out DateTime lDate))
            {
               daysDiff = DateTime.Now.Date.Subtract(lDate.Date );
            }
            else
            {
                UpdateCancelledDate = TodayDateString();
                return true;
            }

            if (daysDiff.Days == 0 || daysDiff.Days > 9)
            {
                UpdateCancelledDate = TodayDateString();
                return false;  // failsafe case , it should ideally not happen b'coz logic is such that if days > 9 then latest installer version has already been downloaded 
                               //      and clearing of this settings would have been done.
            }
            if ( daysDiff.Days % 8 == 0 || daysDiff.Days % 9 == 0 )  // if todays date(as per calculation ) is 7/8 days after dismiss, return true to show the update available card.
            {
                return true;
            }
            return false;
        }
       
        /// <summary>
        /// Accepts only the exact "MM/dd/yyyy" invariant format. Null, empty or other formats throw
        /// inside ParseExact; the exception is logged at info level and the method returns false,
        /// leaving dateTime at the current time.
        /// </summary>
        private bool TryParseDate(string dateString, out DateTime dateTime)
        {
            dateTime = DateTime.Now;
            try
            {
                dateTime = DateTime.ParseExact(dateString, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            }
            catch(Exception e)
            {
                this.Log().Info(e,"Exception occurred while parsing the date string "+dateString);
                return false;
            }
            return true;
        }

        private string TodayDateString()
        {
            return DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
        }

        /// <summary>
        /// Publishes the update-or-dismiss choice; a false flag is also treated as a manual
        /// dismissal, which records today's date and the current installer version.
        /// </summary>
        public void PublishToKibana(string updateMetrics, bool updateOrDismiss)
        {

            _updateMetrics.PublishUpdateViewDismissOrUpdate(updateMetrics, updateOrDismiss);
            if (!updateOrDismiss)
                CardDismissed(false);
            
        }

        public void OpenReleaseNotesMetrics(string releaseNotesScreen)
        {
            _updateMetrics.PublishReleaseNotes(releaseNotesScreen);
        }

        public void PublishFailedViewDismissOrUpdate(bool retry)
        {
            _updateMetrics.PublishFailedViewDismissOrUpdate(retry);
        }
    }
    /// <summary>
    /// Reads and writes the same three setting names through the cross-platform settings store,
    /// scoped under the UpdateAvailableViewModel name, returning empty strings for missing values.
    /// </summary>
    public class LegacyUpdateAvailableSettings
    {
        readonly ISettings _settings =
            new CrossSettingsWrapper<UpdateAvailableViewModel>(CrossSettings.Current, nameof(UpdateAvailableViewModel));


        // to support settings saved from prior versions        
        public string UpdateCancelledVersion
        {
            get => _settings.GetValueOrDefault(nameof(UpdateCancelledVersion), String.Empty);

            set => _settings.AddOrUpdateValue(nameof(UpdateCancelledVersion), value);
        }

        public string UpdateCancelledDate
        {
            get => _settings.GetValueOrDefault(nameof(UpdateCancelledDate), String.Empty);

            set => _settings.AddOrUpdateValue(nameof(UpdateCancelledDate), value);
        }

        public string NewUpdateAvailableDate
        {
            get => _settings.GetValueOrDefault(nameof(NewUpdateAvailableDate), String.Empty);

            set => _settings.AddOrUpdateValue(nameof(NewUpdateAvailableDate), value);
        }
    }
}
