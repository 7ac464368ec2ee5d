/*
 * A view model for choosing a storage plan. It loads the choosable plans from the plan provider
 * into a reactive list, moves the user's current plan to the front, and derives the display flags
 * and texts from the current plan, the client status and the provider's archive state. A chain of
 * WhenAnyValue pipelines turns the close-clicked flag, the selected plan, the provider's current
 * plan and CanGetCloudSpace into a dialog template name, and from that into the archive warning
 * text. Commands either toggle the confirmation dialog or apply a plan through the provider's
 * async setter. On success they confirm the plan, show a notification and close; on failure they
 * open an error modal. Metrics events are started on activation and ended or annotated on close,
 * skip and deactivation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.ViewModels
{
    public class PlanSelectionViewModel : ReactiveViewModel, ICanSetup, IEnableMetricsEventManager
    {
        private readonly IWindowViewManager _windowsManager;
        private readonly UserManagementFeature _userManagementFeature;

        private bool _isFirstTimeUser;
        private bool _isOwner;
        private bool _canGetCloudSpace;
        private string _ownerName;
        private string _footer;
        private bool _shouldHideBlueBar;
        private string _CurrentPlanName;
        private bool _tryPlanAvailable;
        private string _trialPeriod;
        /// <summary>
        /// Source of truth for the plan list; edits made here reach the view through _storagePlans,
        /// which the constructor binds to it.
        /// </summary>
        private readonly ISourceList<IStoragePlan> _storagePlansSourceList;
        private readonly ReadOnlyObservableCollection<IStoragePlan> _storagePlans;
        private bool _isCloseWindowClicked;
        private bool _showDialog;
        private bool _showSpinner;
        private IStoragePlan _selectedPlan;
        private string _planConfirmationText;
        /// <summary>
        /// Backing helpers for the three derived read-only properties; each is built once in the
        /// constructor and updates on the main-thread scheduler.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isTryPlanAvailable;
        private readonly ObservableAsPropertyHelper<string> _confirmationViewTemplate;
        private readonly ObservableAsPropertyHelper<string> _archiveText;

        /// <summary>
        /// Holds the subscription that keeps StoragePlans mirrored from _storagePlansSourceList.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        public double TotalUsage => _appDataContext.ClientStatus.UserInfo.TotalUsedSpace;

        public bool SetupCompleted
        {
            get
            {
                // Reads the live device status on every get rather than caching it, so each read
                // reflects the current readiness.
                return _appDataContext.ClientStatus.DeviceStatus.IsReady();
            }
        }

        public bool IsFirstTimeUser { get => _isFirstTimeUser; set => RaiseAndSetIfChanged(ref _isFirstTimeUser, value); }
        public bool CanGetCloudSpace { get => _canGetCloudSpace; set => RaiseAndSetIfChanged(ref _canGetCloudSpace, value); }

        public bool ShouldHideBlueBar { get => _shouldHideBlueBar; set => RaiseAndSetIfChanged(ref _shouldHideBlueBar, value); }
        public string CurrentPlanName { get => _CurrentPlanName; set => RaiseAndSetIfChanged(ref _CurrentPlanName, value); }
        public bool TryPlanAvailable { get => _tryPlanAvailable; set => RaiseAndSetIfChanged(ref _tryPlanAvailable, value); }

        public string TrialPeriod { get => _trialPeriod; set => RaiseAndSetIfChanged(ref _trialPeriod, value); }
        public ReadOnlyObservableCollection<IStoragePlan> StoragePlans => _storagePlans;

        public bool IsOwner { get => _isOwner; set => RaiseAndSetIfChanged(ref _isOwner, value); }

        public string OwnerName { get => _ownerName; set => RaiseAndSetIfChanged(ref _ownerName, value); }

        public bool IsCloseWindowClicked { get => _isCloseWindowClicked; set => RaiseAndSetIfChanged(ref _isCloseWindowClicked, value); }

        public bool ShowDialog { get => _showDialog; set => RaiseAndSetIfChanged(ref _showDialog, value); }

        public bool ShowSpinner { get => _showSpinner; set => RaiseAndSetIfChanged(ref _showSpinner, value); }

        public IStoragePlan SelectedPlan { get => _selectedPlan; set => RaiseAndSetIfChanged(ref _selectedPlan, value); }

        public string Footer { get => _footer; set => RaiseAndSetIfChanged(ref _footer, value); }

        public string PlanConfirmationText { get => _planConfirmationText; set => RaiseAndSetIfChanged(ref _planConfirmationText, value); }

        public ReactiveCommand<Unit, Unit> BackToSettingsViewCommand { get; }
        public ReactiveCommand<Unit, Unit> UpgradeCommand { get; }
        public ReactiveCommand<Unit, Unit> DowngradeCommand { get; }
        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
        public ReactiveCommand<Unit, Unit> SignUpCommand { get; }
        public ReactiveCommand<Unit, Unit> KeepPlanCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }
        public ReactiveCommand<Unit, Unit> GetMemberPlanWindowCommand { get; }
        public ReactiveCommand<Unit, Unit> ClosePlanSelectionWindowCommand { get; }
        public ReactiveCommand<Unit, Unit> LeaveCloudCommand { get; }
        public ReactiveCommand<Unit, Unit> QuitAppCommand { get; }
        public ReactiveCommand<Unit, Unit> AddLeaveCommand { get; }
        public ReactiveCommand<IStoragePlan, Unit> ShowConfirmationDialogCommand { get; }
        public bool IsTryPlanAvailable => _isTryPlanAvailable.Value;
        public string ConfirmationViewTemplate => _confirmationViewTemplate.Value;
        public string ArchiveText => _archiveText.Value;

        public ReactiveCommand<Unit, Unit> OpenMyDalradexCommand { get; }
        public ReactiveCommand<Unit, Unit> PlanSelectionCommand { get; }

        private AppDataContext _appDataContext;
        private IStoragePlanProvider _storagePlanProvider;
        private IStoragePlan _currentStoragePlan;
        private readonly IPlatform _platform;
        private ClientStatus _currentClientStatus;

        public IStoragePlan CurrentPlan
        {
            get => _currentStoragePlan;
            set
            {
                // Null and same-reference assignments are ignored, so CurrentPlan keeps its last
                // non-null plan and never raises a change for a repeat value.
                if (value is not null && value != _currentStoragePlan)
                {
                    RaiseAndSetIfChanged(ref _currentStoragePlan, value);
                }
            }
        }

        public ClientStatus CurrentClientStatus
        {
            get => _currentClientStatus;
            set
            {
                RaiseAndSetIfChanged(ref _currentClientStatus, value);
            }
        }

        /// <summary>
        /// True only for an owner, with the user-management feature enabled, whose current plan
        /// allows backup; it decides which email load-time metric is restarted.
        /// </summary>
        public bool IsOnboardNicknameScreen => _appDataContext.ClientStatus.IsOwner && _userManagementFeature.IsEnabled && _appDataContext.ClientStatus.CurrentPlanInfo.IsBackupAllowed;

        /// <summary>
        /// A new list is built on every read, holding the "all plans" and "compare plans" tab
        /// labels.
        /// </summary>
        public List<string> PlanSelectionTabs => new List<string>() { Strings.PlanSelectionTabAllPlanText, Strings.PlanSelectionTabComparePlanText };

        private string? _selectedPlanSelectionTab;

        public string SelectedPlanSelectionTab
        {
            // Until the view picks a tab, the getter reports the compare tab, so metrics record
            // that tab as the default selection.
            get => _selectedPlanSelectionTab ?? Strings.PlanSelectionTabComparePlanText;
            set => RaiseAndSetIfChanged(ref _selectedPlanSelectionTab, value);
        }

        private bool _isVerticalScrollPositiontobeReset;

        public bool IsVerticalScrollPositiontobeReset
        {
            get => _isVerticalScrollPositiontobeReset;
            set => RaiseAndSetIfChanged(ref _isVerticalScrollPositiontobeReset, value);
        }

        /// <summary>
        /// Set to the plan name when a confirmation dialog is requested, or to the skip label when
        /// the current plan is kept; it is sent with the choose-plan metrics.
        /// </summary>
        private string MetricsSelection;

        private bool _showBannerMessage;

        public bool ShowBannerMessage
        {
            get => _showBannerMessage;
            set => RaiseAndSetIfChanged(ref _showBannerMessage, value);
        }

        private bool _isFiosNewUser;

        public bool IsFiosNewUser { get => _isFiosNewUser; set => RaiseAndSetIfChanged(ref _isFiosNewUser, value); }

        private bool _isFiosExistingUser;

        public bool IsFiosExistingUser { get => _isFiosExistingUser; set => RaiseAndSetIfChanged(ref _isFiosExistingUser, value); }

        public bool IsFiosUser => IsFiosNewUser || IsFiosExistingUser;

        /// <summary>
        /// Skip is offered only while onboarding is not yet completed.
        /// </summary>
        public bool IsSkipVisible => !_appDataContext.UserSettings.OnBoardingStatus.IsCompleted();


        public PlanSelectionViewModel(IWindowViewManager windowsManager, AppDataContext appDataContext, UserManagementFeature userManagementFeature, IStoragePlanProvider storagePlanProvider, IPlatform platform)
        {
            // Plans are read from the provider once, here; the list changes later only through
            // edits made on the source list.
            var planList = storagePlanProvider.GetChoosablePlans();
            _storagePlansSourceList = new SourceList<IStoragePlan>();
            // Connect plus Bind makes the read-only StoragePlans collection follow every change
            // made to the source list.
            _storagePlansSourceList.Connect()
                .Bind(out _storagePlans)
                .Subscribe()
                .DisposeWith(_disposables);
            // Clear and AddRange run inside one Edit, so observers receive a single batched change
            // set.
            _storagePlansSourceList.Edit(innerList =>
            {
                innerList.Clear();
                innerList.AddRange(planList);
            });
            _footer = storagePlanProvider.PlanSelectionFooter;
            _windowsManager = windowsManager;
            _appDataContext = appDataContext;
            _storagePlanProvider = storagePlanProvider;
            _platform = platform;
            _userManagementFeature = userManagementFeature;
            // CurrentPlan must be set before the IndexOf lookup and the flag logic below, which
            // all read it.
            CurrentPlan = _appDataContext.ClientStatus.CurrentPlanInfo;
            CurrentClientStatus = _appDataContext.ClientStatus;
            // Example: plans [A, B, C] with current plan C gives index 2, and Move(2, 0) yields
            // [C, A, B]. Index 0, or -1 when the current plan is not in the list, leaves the order
            // unchanged.
            var currentPlanIndex = _storagePlansSourceList.Items.IndexOf(CurrentPlan);
            if (currentPlanIndex > 0)
            {
                _storagePlansSourceList.Move(currentPlanIndex, 0);
            }

            // The first plan with a non-empty trial period sets TrialPeriod and TryPlanAvailable.
            // This differs from IsTryPlanAvailable, which reflects only the current plan's trial.
            var tryPlan = _storagePlansSourceList.Items.FirstOrDefault(x => !string.IsNullOrEmpty(x.TrialPeriod));
            if (tryPlan is not null)
            {
                TrialPeriod = tryPlan.TrialPeriod;
                TryPlanAvailable = true;
            }

            _isTryPlanAvailable = this.WhenAnyValue(x => x.CurrentPlan.TrialPeriod, (trialPeriod) => !string.IsNullOrEmpty(trialPeriod)).ToProperty(this, x => x.IsTryPlanAvailable, scheduler: RxApp.MainThreadScheduler);
            // The template name is recomputed whenever any of the four inputs changes.
            // GetTemplateDialog maps them to a dialog name, or to null when no dialog applies.
            _confirmationViewTemplate = this.WhenAnyValue(x => x.IsCloseWindowClicked, x => x.SelectedPlan, x => x._storagePlanProvider.CurrentUserPlan, x => x.CanGetCloudSpace, (planWindowCloseClicked, selPlan, currPlan, canGetCloudSpace) => GetTemplateDialog(planWindowCloseClicked, selPlan, currPlan, canGetCloudSpace)).ToProperty(this, x => x.ConfirmationViewTemplate, scheduler: RxApp.MainThreadScheduler);

            // Text is produced only while the template is the archive-limit case and archive usage
            // exceeds the selected plan's quota; otherwise ArchiveText keeps its previous value.
            _archiveText = this.WhenAnyValue(x => x.ConfirmationViewTemplate, x => x.SelectedPlan, (template, plan) => (template, plan)).Where(c => c.template == "UnArchiveCloudLimitExceeded" && _storagePlanProvider.ArchivePlanUsage > c.plan.Quota).Select(s =>
                {
                    // Lists the names of the other plans with a larger quota than the selected
                    // one. Example: selected quota 100 with A=50, B=200, C=500 gives "B or C".
                    var higherPlans = string.Join(" or ", _storagePlansSourceList.Items.Where(x => x != SelectedPlan && x.Quota > SelectedPlan.Quota).Select(b => b.Name));
                    return string.Format(SelectedPlan.IsBackupAllowed ? Strings.PlanSelectionCloudArchiveLimitBackupExceededText : Strings.PlanSelectionCloudArchiveLimitExceededText, higherPlans);
                }).ToProperty(this, x => x.ArchiveText, scheduler: RxApp.MainThreadScheduler);

            // Owners get an empty OwnerName; members see their owner's name.
            _isOwner = _appDataContext.ClientStatus.IsOwner;
            OwnerName = _isOwner ? string.Empty : _appDataContext.ClientStatus.OwnerName;

            _isFiosNewUser = _storagePlanProvider.IsFiosNewUser;
            _isFiosExistingUser = _storagePlanProvider.IsFiosExistingUser;

            // The bar is hidden for empty or contacts-only plans and for owners. For a non-owner
            // whose setup is not completed, neither branch runs and the flag stays false.
            if (CurrentPlan.IsEmpty || CurrentPlan.IsContactsOnly || _isOwner)
            {
                ShouldHideBlueBar = true;
            }
            else if (SetupCompleted && !_isOwner)
            {
                ShouldHideBlueBar = false;
            }

            // A non-owner with setup completed gets the member message. Otherwise a legacy plan
            // gets the legacy message, which also shows its price, and any other plan gets the
            // standard message.
            CurrentPlanName = SetupCompleted && !_isOwner
                ? string.Format(Strings.VdriveUpgradeCurentPlanMemberMessage, CurrentPlan.Name)
                : CurrentPlan.IsLegacy
                    ? string.Format(Strings.VdriveUpgradeCurentPlanLegacyMessage, CurrentPlan.Name, CurrentPlan.Price)
                    : string.Format(Strings.VdriveUpgradeCurentPlanMessage, CurrentPlan.Name);
            _isFirstTimeUser = CurrentPlan.IsEmpty || CurrentPlan.IsContactsOnly;

            ShowConfirmationDialogCommand = ReactiveCommand.Create<IStoragePlan>(ShowConfirmationDialog);
            BackToSettingsViewCommand = ReactiveCommand.Create(BackToSettingsView);
            QuitAppCommand = ReactiveCommand.Create(QuitApp);
            CloseWindowCommand = ReactiveCommand.Create(CloseWindow);
            ClosePlanSelectionWindowCommand = ReactiveCommand.Create(ClosePlanSelectionWindow);
            KeepPlanCommand = ReactiveCommand.Create(KeepPlanAction);
            // Upgrade, Downgrade, Confirm and SignUp all run the same plan-change handler and
            // differ only in which button binds them.
            UpgradeCommand = ReactiveCommand.Create(ConfirmPlanChangeAsync);
            DowngradeCommand = ReactiveCommand.Create(ConfirmPlanChangeAsync);
            ConfirmCommand = ReactiveCommand.Create(ConfirmPlanChangeAsync);
            SignUpCommand = ReactiveCommand.Create(ConfirmPlanChangeAsync);
            GetMemberPlanWindowCommand = ReactiveCommand.Create(GetMemberPlanWindow);
            OpenMyDalradexCommand = ReactiveCommand.Create(OpenMyDalradex);
            PlanSelectionCommand = ReactiveCommand.Create(PlanSelection);
        }

        /// <summary>
        /// Starts the completed-user or onboarding choose-plan event with the old plan code, then
        /// closes the events of the screens shown before this one.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            if (_appDataContext.UserSettings.OnBoardingStatus.IsCompleted())
            {
                this.CreateStartEventInfo(MetricsEvent.ChoosePlan, (MetricsEventProperties.OLD_PLAN_CODE, _appDataContext.AuthenticationDetails.PlanCode));
            }
            else
            {
                this.CreateStartEventInfo(MetricsEvent.OnBoardingChoosePlan, (MetricsEventProperties.OLD_PLAN_CODE, _appDataContext.AuthenticationDetails.PlanCode));
            }
            EndPreviousScreenEvents();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Windows shows a shared global spinner; other platforms use this view model's
            // ShowSpinner flag. ShowHideSpinner wraps the same split.
            if (PlatformHelper.IsRunningOnWindows())
            {
                ShowGlobalSpinner(false);
            }
            else
            {
                ShowSpinner = false;
            }
            if (!_appDataContext.UserSettings.OnBoardingStatus.IsCompleted())
            {
                // During onboarding, the load-time event for this screen ends once the view has
                // loaded.
                this.GetStartEventInfo(MetricsEvent.OnboardingChoosePlanLoadtime).End();
            }
        }

        /// <summary>
        /// Ends the login and terms events with previous and next screen data. It then marks
        /// choose-plan as the current and drop screen on the onboarding event, so an onboarding
        /// that stops here records this screen.
        /// </summary>
        private void EndPreviousScreenEvents()
        {
            var onBoardingEventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);

            this.GetStartEventInfo(MetricsEvent.Login).End((MetricsEventProperties.PREVIOUS_SCREEN, onBoardingEventInfo.PreviousScreen),
                                                           (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingChoosePlan.Name),
                                                           (MetricsEventProperties.REASON, _appDataContext.UserSettings.LoginPrompt),
                                                           (MetricsEventProperties.AUTH_MODE, _appDataContext.NetworkConfig.Carriers.AuthMode)
                                                          );

            this.GetStartEventInfo(MetricsEvent.OnBoardingTermsAndConditions).End((MetricsEventProperties.PREVIOUS_SCREEN, onBoardingEventInfo.PreviousScreen),
                                                           (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingChoosePlan.Name)
                                                          );
            onBoardingEventInfo.SetOnBoardScreens(onBoardingEventInfo.CurrentScreen, MetricsEvent.OnBoardingChoosePlan.Name);
            onBoardingEventInfo.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingChoosePlan.Name));
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Metrics are finished only on an actual close. After onboarding the choose-plan event
            // ends with the new plan code; during onboarding the properties are only added and the
            // event stays open.
            if (close)
            {
                if (_appDataContext.UserSettings.OnBoardingStatus.IsCompleted())
                {
                    this.GetStartEventInfo(MetricsEvent.ChoosePlan)
                        .AddProperty(MetricsEventProperties.NEW_PLAN_CODE, _appDataContext.AuthenticationDetails.PlanCode)
                        .End((MetricsEventProperties.SELECTION, MetricsSelection), (MetricsEventProperties.SELECTION_TAB, SelectedPlanSelectionTab));
                }
                else
                {
                    this.GetStartEventInfo(MetricsEvent.OnBoardingChoosePlan)
                       .AddProperties((MetricsEventProperties.NEW_PLAN_CODE, _appDataContext.AuthenticationDetails.PlanCode), (MetricsEventProperties.SELECTION, MetricsSelection), (MetricsEventProperties.SELECTION_TAB, SelectedPlanSelectionTab));
                }
            }
        }

        /// <summary>
        /// Closes this view, then opens My Account in settings when the device is ready, or the
        /// what-to-backup step otherwise.
        /// </summary>
        private void BackToSettingsView()
        {
            TryCloseAsync();
            if (_appDataContext.ClientStatus.DeviceStatus.IsReady())
            {
                _windowsManager.DisplayConductorViewFor<SettingsViewModel, MyAccountViewModel>();
            }
            else
            {
                _windowsManager.DisplayConductorViewFor<MasterViewModel, WhatToBackupViewModel>();
            }
        }

        /// <summary>
        /// SelectedPlan must already be set, normally by ShowConfirmationDialog. The dialog is
        /// hidden and the spinner shown around the awaited set call. Success confirms the plan,
        /// notifies and closes; failure opens the error modal with the login cancellation token.
        /// </summary>
        private async void ConfirmPlanChangeAsync()
        {
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.FiosUserChangePlanNotification);
            CreateMetricEmailScreenLoadtimeEvent();
            var ct = _appDataContext.LogInCancellationToken;
            ShowDialog = false;
            if (PlatformHelper.IsRunningOnWindows())
            {
                ShowGlobalSpinner(true);
            }
            else
            {
                ShowSpinner = true;
            }
            var status = await _storagePlanProvider.SetStoragePlanForUserAsync(SelectedPlan, ct);
            if (PlatformHelper.IsRunningOnWindows())
            {
                ShowGlobalSpinner(false);
            }
            else
            {
                ShowSpinner = false;
            }
            if (status)
            {
                _storagePlanProvider.ConfirmSelection(SelectedPlan);
                _storagePlanProvider.ShowPlanChangeNotifiction();
                TryCloseAsync();
            }
            else
            {
                _windowsManager.DisplayModalDialog<PlanSelectionViewModel, GenericErrorViewModel>(ct);
            }
        }

        private void CreateMetricEmailScreenLoadtimeEvent()
        {
            // Only during onboarding; deleting and recreating restarts the next screen's load-time
            // timer on each plan-change attempt.
            if (!_appDataContext.UserSettings.OnBoardingStatus.IsCompleted())
            {
                if (IsOnboardNicknameScreen)
                {
                    this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailNicknameLoadtime);
                }
                else
                {
                    this.DeleteAndCreateStartEventInfo(MetricsEvent.EnterEmailLoadtime);
                }
            }
        }

        /// <summary>
        /// Keeping the plan confirms the current plan. It records the selection as skip and ends
        /// both the choose-plan and the onboarding events as failures before closing.
        /// </summary>
        private void KeepPlanAction()
        {
            MetricsSelection = Strings.OnboardingButtonSkip;
            CreateMetricEmailScreenLoadtimeEvent();
            _storagePlanProvider.ConfirmSelection(CurrentPlan);
            var onBoardingEventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
            this.GetStartEventInfo(MetricsEvent.OnBoardingChoosePlan).EndWithFailure((MetricsEventProperties.PREVIOUS_SCREEN, onBoardingEventInfo.PreviousScreen), (MetricsEventProperties.SELECTION, MetricsSelection), (MetricsEventProperties.SELECTION_TAB, SelectedPlanSelectionTab));
            onBoardingEventInfo.EndWithFailure();
            TryCloseAsync();
        }

        private void ClosePlanSelectionWindow()
        {
            var onBoardingEventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
            this.GetStartEventInfo(MetricsEvent.OnBoardingChoosePlan).EndWithFailure((MetricsEventProperties.PREVIOUS_SCREEN, onBoardingEventInfo.PreviousScreen), (MetricsEventProperties.SELECTION, MetricsSelection), (MetricsEventProperties.SELECTION_TAB, SelectedPlanSelectionTab));
            onBoardingEventInfo.EndWithFailure();
            // A backup-allowed plan closes straight away, confirming the current plan first only
            // when the device is not yet ready. Any other plan sets the close flag and toggles the
            // dialog, which switches the template to its quit-or-continue variants.
            if (CurrentPlan.IsBackupAllowed)
            {
                if (!CurrentClientStatus.DeviceStatus.IsReady())
                {
                    _storagePlanProvider.ConfirmSelection(CurrentPlan);
                }
                TryCloseAsync();
            }
            else
            {
                IsCloseWindowClicked = true;
                ShowDialog = !ShowDialog;
            }
        }

        private void GetMemberPlanWindow()
        {
            // Setting CanGetCloudSpace leads a non-owner with a backup plan to the
            // VDriveGetMyAccount template; CloseWindow then toggles the dialog.
            CanGetCloudSpace = true;
            CloseWindow();
        }

        private void CloseWindow()
        {
            // Clearing the close flag sends the template back to the selected-plan branch of
            // GetTemplateDialog.
            ShowDialog = !ShowDialog;
            IsCloseWindowClicked = false;
        }
        private void QuitApp()
        {
            // The provider's selection is cancelled before the view closes.
            _storagePlanProvider.CancelSelection();
            TryCloseAsync();
        }

        private void ShowConfirmationDialog(IStoragePlan storagePlan)
        {
            IsVerticalScrollPositiontobeReset = true;
            // The trial sentence is appended only when the plan has a trial period, e.g. name and
            // price text followed by a space and the trial-period text.
            PlanConfirmationText = string.IsNullOrEmpty(storagePlan.TrialPeriod) ? string.Format(Strings.PlanConfirmationSubText1, storagePlan.Name, storagePlan.Price) : string.Format(Strings.PlanConfirmationSubText1, storagePlan.Name, storagePlan.Price) + " " + string.Format(Strings.PlanConfirmationSubText2, storagePlan.TrialPeriod);
            MetricsSelection = storagePlan.Name;
            SelectedPlan = storagePlan;
            // The dialog is toggled when the user can't archive, or when archive usage is at or
            // above the plan's quota. Example: archiving allowed, usage 120 and quota 100 toggles
            // it, and the template becomes UnArchiveCloudLimitExceeded.
            if (!_storagePlanProvider.CanUserArchiveCloud || _storagePlanProvider.ArchivePlanUsage >= storagePlan.Quota)
            {
                ShowDialog = !ShowDialog;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins. The plan states are read from the
        /// provider's CurrentUserPlan and the owner flag from the client status.
        /// </summary>
        public string? GetTemplateDialog(bool planWindowCloseClicked, IStoragePlan? selPlan, IStoragePlan currPlan, bool canGetCloudSpace)
        {
            if (planWindowCloseClicked)
            {
                // In the close branch, a current plan that allows backup falls through to null,
                // meaning no template.
                if (_storagePlanProvider.CurrentUserPlan.IsEmpty)
                {
                    return "QuitCloudSetup";
                }
                else if (_storagePlanProvider.CurrentUserPlan.IsContactsOnly)
                {
                    return "ContactsOnlyPlanTemplate";
                }
                else if (!_storagePlanProvider.CurrentUserPlan.IsBackupAllowed)
                {
                    return "NonVdriveContinueWithCurrentPlan";
                }
                return null;
            }
            else
            {
                if (selPlan is null)
                {
                    return null;
                }
                var isTryPlanAvailable = !string.IsNullOrEmpty(selPlan.TrialPeriod);
                // The archive-limit check comes before every plan-type check, so it overrides them
                // whenever archive usage exceeds the selected quota.
                if (_storagePlanProvider.CanUserArchiveCloud && _storagePlanProvider.ArchivePlanUsage > selPlan.Quota)
                {
                    return "UnArchiveCloudLimitExceeded";
                }
                // New users (empty or contacts-only plan) get the unlimited sign-up template for
                // the two listed plan codes and the try-plan template for any other plan.
                if (_storagePlanProvider.CurrentUserPlan.IsEmpty || _storagePlanProvider.CurrentUserPlan.IsContactsOnly)
                {
                    if (IsUnlimitedIndividualPlan(selPlan))
                    {
                        return "UnlimitedIndividualSignup";
                    }
                    else
                    {
                        return "NewUserTryPlan";
                    }

                }
                else if (_appDataContext.ClientStatus.IsOwner && _storagePlanProvider.CurrentUserPlan.IsBackupAllowed && !selPlan.IsBackupAllowed)
                {
                    // Example: an owner on a backup plan with quota 500 who selects a backup plan
                    // with quota 200 skips this case and gets VDriveDowngradeToVDrive below.
                    return "VDriveDowngradeToNonVDrive";
                }
                else if (_appDataContext.ClientStatus.IsOwner && _storagePlanProvider.CurrentUserPlan.Quota > selPlan.Quota)
                {
                    return "VDriveDowngradeToVDrive";
                }
                else if (!_appDataContext.ClientStatus.IsOwner && _storagePlanProvider.CurrentUserPlan.IsBackupAllowed && canGetCloudSpace)
                {
                    // Members on a backup plan: the get-space request wins, then the selected
                    // plan's trial period picks try-plan over sign-up.
                    return "VDriveGetMyAccount";
                }
                else if (!_appDataContext.ClientStatus.IsOwner && _storagePlanProvider.CurrentUserPlan.IsBackupAllowed && isTryPlanAvailable)
                {
                    return "VDriveMemberTryPlan";
                }
                else if (!_appDataContext.ClientStatus.IsOwner && _storagePlanProvider.CurrentUserPlan.IsBackupAllowed && !isTryPlanAvailable)
                {
                    return "VDriveMemberSignUp";
                }
                // Reached by owners moving to an equal or larger quota, and by members whose
                // current plan doesn't allow backup.
                return "VDriveUpgradeToVDrive";

            }
        }

        private bool IsUnlimitedIndividualPlan(IStoragePlan selPlan)
        {
            // Matches the selected plan's code against two fixed codes.
            return (selPlan.PlanCode == "VLD" || selPlan.PlanCode == "YU3");
        }

        /// <summary>
        /// Fetches the account from the provider. With no current plan in the response, or one
        /// whose FeatureCode equals the current PlanCode, it shows the banner and stops. Otherwise
        /// it applies a StoragePlan built from the response, like ConfirmPlanChangeAsync does.
        /// Exceptions are logged, the spinner is hidden and the error modal is shown.
        /// </summary>
        private async void PlanSelection()
        {
            var ct = _appDataContext.LogInCancellationToken;
            AccountResponse accountRespone = new AccountResponse();
            try
            {
                _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.FiosUserChangePlanNotification);
                ShowHideSpinner(true);
                accountRespone = await _storagePlanProvider.FetchAccountResponse(ct);
                if (accountRespone.Plans.CurrentPlan == null || CurrentPlan.PlanCode == accountRespone.Plans.CurrentPlan.FeatureCode)
                {
                    ShowBannerMessage = true;
                    ShowHideSpinner(false);
                    return;
                }

                var selectedPlan = new StoragePlan(accountRespone.Plans.CurrentPlan);
                var status = await _storagePlanProvider.SetStoragePlanForUserAsync(selectedPlan, ct);

                ShowHideSpinner(false);
                if (status)
                {
                    _storagePlanProvider.ConfirmSelection(selectedPlan);
                    _storagePlanProvider.ShowPlanChangeNotifiction();
                    TryCloseAsync();
                }
                else
                {
                    _windowsManager.DisplayModalDialog<PlanSelectionViewModel, GenericErrorViewModel>(ct);
                }
            }
            catch (Exception ex)
            {
                LogHost.Log(this).Error(ex, $"Exception occurred while Getting Account Response");
                ShowHideSpinner(false);
                _windowsManager.DisplayModalDialog<PlanSelectionViewModel, GenericErrorViewModel>(ct);
            }
        }

        private void OpenMyDalradex()
        {
            ShowBannerMessage = false;
            // The null-conditional chain passes null to OpenWebPage when the network config or
            // carriers are missing.
            _platform.OpenWebPage(_appDataContext.NetworkConfig?.Carriers?.GotoMyDalradexURL);
            this.CreateSingleEventInfo(MetricsEvent.GotoMyDalradex);
        }

        private void ShowHideSpinner(bool isShowHide)
        {
            if (PlatformHelper.IsRunningOnWindows())
            {
                ShowGlobalSpinner(isShowHide);
            }
            else
            {
                ShowSpinner = isShowHide;
            }
        }
    }
}
