/*
 * Tracks the user's storage plan and the list of plans offered to them. It fetches both from the
 * plans API and mirrors the current plan into the shared AppDataContext, in
 * ClientStatus.CurrentPlanInfo and the authentication plan code. LoadPlansAsync is the central
 * refresh: it fetches the account response, provisions a plan when the server asks for one,
 * rebuilds _allPlans and derives the current plan. Choosing a plan is a handshake:
 * DisplayUpgradeForAllAsync opens the selection view and awaits _selectionStepAwaiter, which
 * ConfirmSelection or CancelSelection completes. _planSelectionResult carries the outcome across
 * calls and blocks plan presentation at login until Clear sets it to Clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.SharedModel
{
	public class StoragePlansProvider : IStoragePlanProvider, IEnableLogger
	{
		readonly AppDataContext _appDataContext;
		readonly IWindowViewManager _windowManager;
		readonly IPlansApi _plansApi;
		readonly AppSettings _appSettings;
		readonly PlanSelectionFeature _planSelectionFeature;
		readonly ToolbarManager _toolbarManager;
		readonly IPlatform _platform;

		/// <summary>
		/// Links the selection view to the awaiting flow; ConfirmSelection completes it with a plan
		/// and CancelSelection with StoragePlan.Empty.
		/// </summary>
		readonly StateStepAwaiter<IStoragePlan> _selectionStepAwaiter = new StateStepAwaiter<IStoragePlan>();
		/// <summary>
		/// Rebuilt by LoadPlansAsync. UpdatePlans swaps in a new list instance, so code should not
		/// keep a reference to the old list.
		/// </summary>
		List<IStoragePlan> _allPlans = new List<IStoragePlan>();
		bool _isMember;
		/// <summary>
		/// Starts as KeepPlan rather than Clean, so PresentPlansAtLoginForUpgradeAsync returns
		/// early until Clear has run.
		/// </summary>
		PlanSelectionResult _planSelectionResult = PlanSelectionResult.KeepPlan;
		/// <summary>
		/// Count of available plans in the last successful account response. Zero, together with a
		/// wireline login, selects between the two wireline-user checks below.
		/// </summary>
		int PlansCount;
		/// <summary>
		/// VerifyCanBeArchived compares the archive response's status code with this value; a match
		/// marks a multi-archive account.
		/// </summary>
		const string MultiArchiveCode = "4553";

		/// <summary>
		/// Falls back to StoragePlan.Empty, so callers never get null from the shared status.
		/// </summary>
		public IStoragePlan CurrentUserPlan => _appDataContext.ClientStatus.CurrentPlanInfo ?? StoragePlan.Empty;

		public string CurrentPlanName
		{
			get
			{
				// Only members on a backup-capable plan get the shared-text prefix before the plan
				// name.
				if (CurrentUserPlan.IsBackupAllowed
				    && _isMember)
				{
					return Welletec.Cloud.UI.Localization.Strings.SharedText + " " + CurrentUserPlan.Name;
				}
				else
				{
					return CurrentUserPlan.Name;
				}
			}
		}

		public bool HasNewPlanSelected => _planSelectionResult.IsSelected;

		public UserType CurrentUserType
		{
			get
			{
				if (_isMember)
				{
					return UserType.Member;
				}
				else
				{
					return UserType.Primary;
				}
			}
		}

		public int DaysRemainingToArchive
		{
			// Counts whole calendar days from today to the archive date. For example, an archive
			// on the 20th read on the 17th gives 3, and a past date gives a negative number.
			// int.MaxValue means no countdown applies: the plan is not contacts-only, there are no
			// settings, or the date is still the DateTime.MaxValue sentinel.
			get
			{
				if (CurrentUserPlan.IsContactsOnly
				    && _appDataContext.UserSettings != null
				    && _appDataContext.UserSettings.DateWhenArchiveCloud != DateTime.MaxValue)
				{
					return (_appDataContext.UserSettings.DateWhenArchiveCloud.Date - DateTime.Now.Date).Days;
				}

				return int.MaxValue;
			}
		}

		public bool IsUserInGracePeriod
		{
			// True only for 1 to GracePeriodToArchive remaining days. With a grace period of 30,
			// days 1 to 30 qualify, while 0 or less (date reached) and int.MaxValue do not.
			get
			{
				return CurrentUserPlan.IsContactsOnly && DaysRemainingToArchive > 0 &&
				       (DaysRemainingToArchive <= _appSettings.GracePeriodToArchive == true);
			}
		}

		public bool CanUserCancelPlan
		{
			// Leaving the cloud moves the account to a contacts-only plan, so cancelling needs
			// such a plan in the list, or a member who signed in as an OTT user.
			get
			{
				if (_planSelectionFeature.IsEnabled)
				{
					return _allPlans.Any(x => x.IsContactsOnly) || (_appDataContext.AuthenticationDetails.IsOttUser && _isMember);
				}

				return false;
			}
		}

		public bool CanUserChangePlan
		{
			// Requires the feature flag plus one of three cases: any backup-capable plan is
			// offered, the user is on a contacts-only plan, or an existing wireline user has no
			// offered plans.
			get
			{
				if (_planSelectionFeature.IsEnabled)
				{
					return (_allPlans.Count(p => p.IsBackupAllowed) > 0 || CurrentUserPlan.IsContactsOnly || IsFiosExistingUser);
				}

				return false;
			}
		}

		/// <summary>
		/// Both wireline checks need a wireline login with zero offered plans; they differ only in
		/// whether a current plan is set.
		/// </summary>
		public bool IsFiosNewUser => CurrentUserPlan.IsEmpty && PlansCount == 0 && _appDataContext.AuthenticationDetails.IsWirelineUser;

		public bool IsFiosExistingUser => !CurrentUserPlan.IsEmpty && PlansCount == 0 && _appDataContext.AuthenticationDetails.IsWirelineUser;

		/// <summary>
		/// Case-insensitive substring test, so any plan code containing "ott" in any casing counts.
		/// </summary>
		public bool IsOttUser => CurrentUserPlan.PlanCode.ToUpperInvariant().Contains("OTT");
		public bool HasPlanChangedByExternalMeans { get; private set; }
		public bool CanUserArchiveCloud { get; private set; }
		public long ArchivePlanUsage { get; private set; }
		public bool MultiArchiveAccountExists { get; private set; }

		public StoragePlansProvider(AppDataContext appDataContext, IWindowViewManager windowManager,
			IPlansApi userPlansClient,
			AppSettings appSettings,
			PlanSelectionFeature planSelectionFeature,
			ToolbarManager toolbarManager,
			IPlatform platform)
		{
			_appDataContext = appDataContext;
			_windowManager = windowManager;
			_plansApi = userPlansClient;
			_appSettings = appSettings;
			_planSelectionFeature = planSelectionFeature;
			// Starts the shared current plan as empty, so CurrentUserPlan stays empty until
			// LoadPlansAsync fills it.
			_appDataContext.ClientStatus.CurrentPlanInfo = StoragePlan.Empty;
			_toolbarManager = toolbarManager;
			_platform = platform;
		}
		public string PlanSelectionFooter { get; private set; }

		/// <summary>
		/// Clean is the only state in which the login flow will present plans again.
		/// </summary>
		public void Clear()
		{
			_allPlans.Clear();
			_appDataContext.ClientStatus.CurrentPlanInfo = StoragePlan.Empty;
			_planSelectionResult = PlanSelectionResult.Clean;
		}

		/// <summary>
		/// The client status is refreshed whether or not plan selection is enabled. The
		/// external-change flag compares the incoming code with the local plan as it was before any
		/// reload.
		/// </summary>
		public async void Update(IUserInfo info)
		{
			_appDataContext.ClientStatus.Update(info);
			if (!_planSelectionFeature.IsEnabled)
			{
				return;
			}

			HasPlanChangedByExternalMeans = CurrentUserPlan.PlanCode != info.PlanCode;
		}

		/// <summary>
		/// Plans are reloaded first, so CurrentUserPlan matches the server. Then open screens close
		/// and the selection awaiter is completed with that plan, which releases a flow that may be
		/// waiting in DisplayUpgradeForAllAsync. Only primary users get the toolbar notification.
		/// </summary>
		public async Task CompleteExternalPlanChange()
		{
			await LoadPlansAsync(_appDataContext.LogInCancellationToken).ConfigureAwait(false);
			_platform.OnUIThread(_windowManager.CloseAllScreens);
			ConfirmSelection(CurrentUserPlan);
			
			if (CurrentUserType == UserType.Primary)
			{
				ShowPlanChangeNotifiction();
			}
			_appDataContext.AppStatus.PlanChanged(PlanSelectionResult.Completed);
			CompletePlanChange();
		}

		public void CompletePlanChange()
		{
			_planSelectionResult = PlanSelectionResult.Completed;
		}

		public async Task<bool> LoadPlansAsync(CancellationToken cancellationToken)
		{
			(bool isSuccess, AccountResponse response) = await FetchPlans(cancellationToken).ConfigureAwait(false);

			this.Log().Info($"Load plan response {isSuccess}");

			// A failed fetch leaves _allPlans, the member flag and the current plan untouched.
			if (!isSuccess)
			{
				return false;
			}

			_allPlans.Clear();

			_isMember = response.IsMember;
			PlansCount = response.Plans.AvailablePlans.Count;

			string planCode = response.FeatureCode;

			// When the server asks for provisioning, the feature code is set on the account before
			// the plans are loaded. If that fails, an error dialog opens and loading stops with
			// _allPlans already empty.
			if (response.IsProvisioningRequired
			    && !string.IsNullOrEmpty(planCode))
			{
				this.Log().Info($"Plan Provisioning Required: {response.IsProvisioningRequired}; Plan code {planCode}. Setting Plancode.");

				if (!await SetStoragePlanForUserAsync(planCode, cancellationToken))
				{
					_windowManager.DisplayModalDialog<PlanSelectionViewModel, GenericErrorViewModel>(_appDataContext.LogInCancellationToken);
					return false;
				}
			}

			// LoadPlans also sets CurrentPlanInfo from the response's current plan; a non-empty
			// match below replaces it.
			LoadPlans(response);

			this.Log().Info($"ContactOnly Plan Available: {CanUserCancelPlan}. Plan Provisioning Required: {response.IsProvisioningRequired}");

			// GetPlanInfo may replace the matching entry in _allPlans with a copy marked as free.
			IStoragePlan selectedPlan = GetPlanInfo(planCode);

			// A move from a known plan code to a different, contacts-only plan starts the archive
			// countdown.
			if (!string.IsNullOrEmpty(_appDataContext.AuthenticationDetails.PlanCode)
			    && _appDataContext.AuthenticationDetails.PlanCode != planCode
			    && selectedPlan.IsContactsOnly)
			{
				SetCloudLeaveNotificationDate();
			}

			if (!selectedPlan.IsEmpty)
			{
				SetUserPlanInfo(selectedPlan);
			}

			// Runs last because it reads CurrentUserPlan to decide whether individual plans must
			// be locked.
			UpdatePlans();
			return true;
		}

		public async Task<bool> VerifyCurrentPlan(CancellationToken cancellationToken)
		{
			(bool isSuccess, AccountResponse response) = await FetchPlans(cancellationToken).ConfigureAwait(false);
			
			if (!isSuccess)
			{
				return false;
			}

			// While provisioning is pending, the server code counts as the empty string, so only
			// an empty local code matches. A failed fetch returns false.
			string planCode = response.IsProvisioningRequired ? string.Empty : response.FeatureCode;
			return _appDataContext.AuthenticationDetails.PlanCode == planCode;
		}

		public IStoragePlan GetRecommendedPlan()
		{
			// Among recommended plans, a backup-capable one is preferred. The sort is stable, so
			// ties keep list order.
			return _allPlans.Where(x => x.IsRecommended)
				.DefaultIfEmpty(StoragePlan.Empty)
				.OrderByDescending(x => x.IsBackupAllowed)
				.FirstOrDefault(x => x.IsRecommended);
		}

		public List<IStoragePlan> GetChoosablePlans()
		{
			// Existing wireline users see every plan, ordered by rank.
			if (IsFiosExistingUser)
			{
				return _allPlans.OrderBy(m => m.Rank).ToList();
			}

			List<IStoragePlan> plans = _allPlans.Where(x => x.PlanType.HasFlag(PlanTypes.Personal) && !x.PlanType.HasFlag(PlanTypes.OTT) && !x.PlanType.HasFlag(PlanTypes.Individual_DV)).OrderByDescending(x => x.PlanType.HasFlag(PlanTypes.Paid)).ThenBy(x => x.Quota).ToList();
			List<IStoragePlan> addOrDeletePlans = _allPlans.Where(x => x.PlanType.HasFlag(PlanTypes.Individual_DV)).OrderBy(x => x.Quota).ToList();

			if (_isMember)
			{
				// VDrive plan might be displayed, when user login as child user.
				// In this case VDrive plan would be the same as member plan.
				// Do not display duplicated VDrive plan.
				addOrDeletePlans = addOrDeletePlans.Where(x => x.PlanCode != _appDataContext.ClientStatus.CurrentPlanInfo.PlanCode).ToList();
			}

			plans.AddRange(addOrDeletePlans);

			// The final sort by Rank is stable, so earlier orderings (paid plans first, then by
			// quota, then appended individual plans) only decide ties between equal ranks.
			return plans.OrderBy(m => m.Rank).ToList();
		}

		public async Task<PlanSelectionResult> LeaveCloudAsync(CancellationToken cancellationToken)
		{
			// Leaving means switching to the first contacts-only plan in the list.
			IStoragePlan plan = _allPlans.FirstOrDefault(x => x.IsContactsOnly) ?? StoragePlan.Empty;

			// Settings are disabled during the request and re-enabled afterwards on every path,
			// because exceptions are caught.
			_appDataContext.ClientStatus.IsSettingsEnabled = false;

			bool result = false;
			try
			{
				var leaveCloudRequest = new ModifyAccountRequest(plan.PlanCode);
				result = await _plansApi.ModifyPlanAsync(leaveCloudRequest, cancellationToken);
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occurred while Leaveing Cloud");
			}

			this.Log().Info($"Leave Cloud Successful : {result}");
			// On success, the local plan, archive countdown and toolbar are updated before
			// TriggerPlanChange starts a background reload.
			if (result)
			{
				SetUserPlanInfo(plan);
				_windowManager.TryCloseConductor<SettingsViewModel>();
				SetCloudLeaveNotificationDate();
				_toolbarManager.ShowToolbar();
				_planSelectionResult = PlanSelectionResult.Selected;
				TriggerPlanChange(_planSelectionResult);
			}

			_appDataContext.ClientStatus.IsSettingsEnabled = true;
			return result ? _planSelectionResult: PlanSelectionResult.Failed;
		}

		/// <summary>
		/// With no current plan this is a first-time set call; otherwise it is a modify call. On
		/// success, the archive date goes back to the DateTime.MaxValue sentinel that
		/// DaysRemainingToArchive treats as "no countdown".
		/// </summary>
		public async Task<bool> SetStoragePlanForUserAsync(IStoragePlan plan, CancellationToken cancellationToken)
		{
			bool result = false;
			_appDataContext.ClientStatus.IsSettingsEnabled = false;

			if (CurrentUserPlan.IsEmpty)
			{
				result = await SetStoragePlanForUserAsync(plan.PlanCode, cancellationToken);
			}
			else
			{
				result = await ModifyStoragePlanForUserAsync(plan.PlanCode, cancellationToken);
			}

			if (result)
			{
				SetUserPlanInfo(plan);
				_appDataContext.UserSettings.DateWhenArchiveCloud = DateTime.MaxValue;
			}

			_appDataContext.ClientStatus.IsSettingsEnabled = true;
			return result;
		}

		public async Task<PlanSelectionResult> PresentPlansForSetupAsync()
		{
			PlanSelectionResult result;

			// Users who can already back up skip the selection view and get a Selected result
			// tagged with SyncTriggers.UserSetup.
			if (CurrentUserPlan.IsBackupAllowed)
			{
				result = PlanSelectionResult.Create(PlanSelectionResult.Selected, SyncTriggers.UserSetup, true);
			}
			else
			{
				result = await DisplayUpgradeViewAsync().ConfigureAwait(false);
			}

			_planSelectionResult = result;
			TriggerPlanChange(result);
			return result;
		}

		public async Task<PlanSelectionResult> PresentPlansAtLoginForUpgradeAsync(OnBoardingStatus status)
		{
			// Checks run in order. Users who cannot change plans, other than new wireline users,
			// keep their plan. An earlier unfinished selection is returned as is. Otherwise the
			// state is set to KeepPlan before the decision.
			if (!CanUserChangePlan && !IsFiosNewUser)
			{
				this.Log().Error($"User type {_appDataContext.AuthenticationDetails.DalradexUserType}. User doesnt have VDrive plans. Keeping the existing plan.");
				return PlanSelectionResult.KeepPlan;
			}

			if (_planSelectionResult != PlanSelectionResult.Clean)
			{
				this.Log().Info("Plan has already changed. Until plan change is complete, new plan can not be selected at Login.");
				return _planSelectionResult;
			}

			_planSelectionResult = PlanSelectionResult.KeepPlan;
			// The view is skipped for backup plans, or for mobile-backup plans once onboarding is
			// complete. The exception is plan code "VD2" when a "VLD" plan is also offered, which
			// still shows the view.
			if (CurrentUserPlan.IsBackupAllowed || (CurrentUserPlan.IsMobileBackupAllowed && status.IsCompleted()))
			{
				if (CurrentUserPlan.PlanCode != "VD2" || IsCurrentPlan2TBAndNoUnlimtedIndividual())
				{
					this.Log().Info("User is already on VDrive plan or OnBoarding completed. No need to present plans.");
					return _planSelectionResult;
				}
			}

			PlanSelectionResult result = await DisplayUpgradeViewAsync().ConfigureAwait(false);
			// After the view returns, plans are reloaded before the result is returned, so callers
			// see refreshed state.
			Task<bool> getPlan = Task.Run(async () =>
				await LoadPlansAsync(_appDataContext.LogInCancellationToken).ConfigureAwait(false));
			Task.WaitAll(getPlan);
			return result;
		}

		public async Task<PlanSelectionResult> PresentPlansForChangePlanAsync()
		{
			// Unlike the login path, nothing is checked first: the view always opens, and a
			// Selected result starts a background reload.
			PlanSelectionResult result = await DisplayUpgradeViewAsync().ConfigureAwait(false);
			TriggerPlanChange(result);
			return result;
		}

		/// <summary>
		/// Completes the awaiter that DisplayUpgradeForAllAsync waits on. CancelSelection passes
		/// StoragePlan.Empty, which that method turns into a log-out.
		/// </summary>
		public void ConfirmSelection(IStoragePlan plan)
		{
			_selectionStepAwaiter.SetStepComplete(plan);
		}

		public void CancelSelection()
		{
			_selectionStepAwaiter.SetStepComplete(StoragePlan.Empty);
		}

		/// <summary>
		/// Clears the archive date of a contacts-only user only outside the grace window, meaning
		/// the date has been reached or lies further ahead than the grace period. Returns true only
		/// when a date was actually cleared.
		/// </summary>
		public bool ResetLeftCloud()
		{
			if (_appDataContext.UserSettings == null || !CurrentUserPlan.IsContactsOnly)
			{
				return false;
			}

			if (IsUserInGracePeriod)
			{
				return false;
			}

			if (_appDataContext.UserSettings.DateWhenArchiveCloud == DateTime.MaxValue)
			{
				return false;
			}

			_appDataContext.UserSettings.DateWhenArchiveCloud = DateTime.MaxValue;
			return true;
		}

		async Task<PlanSelectionResult> DisplayUpgradeViewAsync()
		{
			// Loads plans only when the list is empty, so the view has something to show; the
			// outcome is also stored in _planSelectionResult.
			if (!_allPlans.Any())
			{
				await LoadPlansAsync(_appDataContext.LogInCancellationToken).ConfigureAwait(false);
			}

			PlanSelectionResult result = await DisplayUpgradeForAllAsync().ConfigureAwait(false);
			_planSelectionResult = result;
			return _planSelectionResult;
		}

		async Task<PlanSelectionResult> DisplayUpgradeForAllAsync()
		{
			_windowManager.DisplayConductorViewFor<MasterViewModel, PlanSelectionViewModel>();

			// The plan is captured before the await, so the comparison uses the plan as it was
			// when the view opened, even if a reload changes CurrentUserPlan in the meantime.
			IStoragePlan currentPlan = CurrentUserPlan;
			IStoragePlan planSelected = await _selectionStepAwaiter.GetStepAwaiter(_appDataContext.LogInCancellationToken).ConfigureAwait(false);
			// A null or empty selection closes the view and ends in LogOut instead of reaching
			// GetPlanSelectionResult.
			if (planSelected == null || planSelected.IsEmpty)
			{
				_windowManager.TryCloseConductor<MasterViewModel>();
				this.Log().Info("User must have cancelled the opereration. Logging out.");
				return PlanSelectionResult.LogOut;
			}

			this.Log().Info($"Plan changed: {!planSelected.IsEmpty}. SelectedPlan : {planSelected}");
			return GetPlanSelectionResult(currentPlan, planSelected);
		}

		/// <summary>
		/// Keeps the two shared copies of the plan in step: the status object and the
		/// authentication plan code.
		/// </summary>
		void SetUserPlanInfo(IStoragePlan plan)
		{
			_appDataContext.ClientStatus.CurrentPlanInfo = plan;
			_appDataContext.AuthenticationDetails.UpdatePlanCode(plan.PlanCode);
		}

		/// <summary>
		/// Sets the archive date GracePeriodToArchive days from now (for example, 30 days ahead)
		/// and resets the device status to Unknown.
		/// </summary>
		void SetCloudLeaveNotificationDate()
		{
			_appDataContext.ClientStatus.DeviceStatus = DeviceStatus.Unknown;
			_appDataContext.UserSettings.DateWhenArchiveCloud = DateTime.Now.AddDays(_appSettings.GracePeriodToArchive);
		}

		/// <summary>
		/// Exceptions are logged and not rethrown; host-not-found is logged at Info level and other
		/// errors at Error level. Success is read from the response status.
		/// </summary>
		async Task<(bool, AccountResponse?)> FetchPlans(CancellationToken cancellationToken)
		{
			AccountResponse accountResponse = new();

			try
			{
				accountResponse = await _plansApi.GetAccountResponseAsync(cancellationToken);
			}
			catch (Exception exception)
			{
				if (exception is SocketException { SocketErrorCode: SocketError.HostNotFound })
				{
					this.Log().Info(exception, "Exception occurred while Getting Account Response");
				}
				else
				{
					this.Log().Error(exception, "Exception occurred while Getting Account Response");
				}
			}

			if (!accountResponse.Status.IsSuccessful)
			{
				return (false, accountResponse);
			}

			return (accountResponse.Status.IsSuccessful, accountResponse);
		}

		/// <summary>
		/// Appends to _allPlans, so callers clear the list first.
		/// </summary>
		void LoadPlans(AccountResponse accountResponse)
		{
			_appDataContext.ClientStatus.UserInfo.ContactEmail = accountResponse.Email;

			foreach (Feature feature in accountResponse.Plans.AvailablePlans)
			{
				_allPlans.Add(new StoragePlan(feature));
			}

			if (accountResponse.Plans.CurrentPlan != null)
			{
				StoragePlan currentPlan = new(accountResponse.Plans.CurrentPlan);

				// The current plan is added when it is not among the offered plans, so lookups by
				// code still find it.
				if (!currentPlan.IsEmpty && _allPlans.Any(ap => ap.PlanCode == currentPlan.PlanCode) == false)
				{
					_allPlans.Add(currentPlan);
				}

				_appDataContext.ClientStatus.CurrentPlanInfo = StoragePlan.Empty;
				_appDataContext.ClientStatus.CurrentPlanInfo = currentPlan;
				_appDataContext.ClientStatus.IsMemberManagementEnabled = accountResponse.IsManageMembersEnabled;
			}

			this.PlanSelectionFooter = accountResponse.Plans.Footer.Title;
		}

		/// <summary>
		/// Acts only for users with no plan or an OTT plan. Individual plans are swapped for copies
		/// built with both flags false, and the list is rebuilt rather than changed in place.
		/// </summary>
		void UpdatePlans()
		{
			if (!CurrentUserPlan.IsEmpty && !CurrentUserPlan.PlanType.HasFlag(PlanTypes.OTT))
			{
				return;
			}

			this.Log().Info("Current user plan is SHARABLE (Family plan). Make VDrive plans not subscribable.");

			List<IStoragePlan> plans = new List<IStoragePlan>();
			foreach (IStoragePlan plan in _allPlans)
			{
				IStoragePlan newPlan = plan;
				if (plan.PlanType.HasFlag(PlanTypes.Individual_DV))
				{
					newPlan = new StoragePlan(plan, false, false);
				}

				plans.Add(newPlan);
			}

			_allPlans = plans;
		}

		IStoragePlan GetPlanInfo(string planCode)
		{
			// Returns StoragePlan.Empty when no code matches.
			IStoragePlan selectedPlan = _allPlans.FirstOrDefault(x => x.PlanCode == planCode) ?? StoragePlan.Empty;
			if (!StoragePlan.Empty.Equals(selectedPlan))
			{
				// If a plan is unlimited VDrive and user is on a free plan. then show the plan as free.
				bool planIsFree = _allPlans.Count(p => p.IsBackupAllowed) == 0 && !selectedPlan.IsContactsOnly;
				if (planIsFree)
				{
					// The copy goes back at the same index, so _allPlans and the returned value
					// refer to the same instance. The copy is built with the second flag false and
					// the third true.
					int index = _allPlans.IndexOf(selectedPlan);
					selectedPlan = new StoragePlan(selectedPlan, false, planIsFree);
					_allPlans.RemoveAt(index);
					_allPlans.Insert(index, selectedPlan);
				}
			}

			return selectedPlan;
		}

		/// <summary>
		/// Sent as a manage action. Unlike ModifyAccount, the local plan and archive date are left
		/// unchanged on success.
		/// </summary>
		public async Task<bool> RestoreAccount(IStoragePlan plan, CancellationToken cancellationToken)
		{
			bool result = false;
			_appDataContext.ClientStatus.IsSettingsEnabled = false;

			try
			{
				var RestoreAccountRequest = new ModifyAccountRequest(plan.PlanCode, isManageAction: true);
				result = await _plansApi.ModifyPlanAsync(RestoreAccountRequest, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occured while restoring cloud account for the plan. Plancode " + plan.PlanCode);
			}

			_appDataContext.ClientStatus.IsSettingsEnabled = true;
			return result;
		}

		/// <summary>
		/// Unlike ModifyStoragePlanForUserAsync, this updates the local plan and clears the archive
		/// date on success; settings are re-enabled on every path.
		/// </summary>
		public async Task<bool> ModifyAccount(IStoragePlan plan, CancellationToken cancellationToken)
		{
			bool result = false;
			_appDataContext.ClientStatus.IsSettingsEnabled = false;

			try
			{
				var modifyAccountRequest = new ModifyAccountRequest(plan.PlanCode);
				result = await _plansApi.ModifyPlanAsync(modifyAccountRequest, cancellationToken).ConfigureAwait(false);
				if (result)
				{
					SetUserPlanInfo(plan);
					_appDataContext.UserSettings.DateWhenArchiveCloud = DateTime.MaxValue;
				}
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occured while modifying plan. Plancode " + plan.PlanCode);
			}

			_appDataContext.ClientStatus.IsSettingsEnabled = true;
			return result;
		}

		/// <summary>
		/// Returns false on any exception, so a refused call and a failed call look the same to
		/// callers.
		/// </summary>
		public async Task<bool> SetStoragePlanForUserAsync(string planCode, CancellationToken cancellationToken)
		{
			bool result = false;
			
			try
			{
				result = await _plansApi.SetPlanAsync(planCode, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occured while setting plan. Plancode " + planCode);
			}

			return result;
		}

		public async Task<bool> ModifyStoragePlanForUserAsync(string planCode, CancellationToken cancellationToken)
		{
			bool result = false;

			try
			{
				var modifyAccountRequest = new ModifyAccountRequest(planCode);
				result = await _plansApi.ModifyPlanAsync(modifyAccountRequest, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occured while modifying plan. Plancode " + planCode);
			}

			return result;
		}


		async Task VerifyCanBeArchived(CancellationToken cancellationToken)
		{
			AccountResponse accountResponse = new AccountResponse();
			// Flags are reset first, so a failed call leaves archiving disabled and usage at 0.
			CanUserArchiveCloud = false;
			ArchivePlanUsage = 0;
			try
			{
				accountResponse = await _plansApi.GetArchivedAccountDetails(cancellationToken);
				// A status matching MultiArchiveCode enables archiving and marks a multi-archive
				// account; a successful status also enables it and records usage.
				if (accountResponse.Status.Code == MultiArchiveCode)
				{
					CanUserArchiveCloud = true;
					MultiArchiveAccountExists = true;
				}

				this.Log().Info($"Archive account response code: {accountResponse.Status.Code}. message : {accountResponse.Status.Message}");
			}
			catch (Exception exception)
			{
				this.Log().Error(exception, "Exception occurred while Getting Archived Account Response");
			}

			if (accountResponse.Status.IsSuccessful)
			{
				CanUserArchiveCloud = true;
				ArchivePlanUsage = accountResponse.DvUsage;
			}
		}

		void ClearArchiveFlags()
		{
			CanUserArchiveCloud = false;
			MultiArchiveAccountExists = false;
			ArchivePlanUsage = 0;
		}

		/// <summary>
		/// Checks run in order. Example: a current backup plan and a selected mobile-backup plan
		/// give Selected with the ConsumerCancelledPlan trigger. Any other differing pair falls
		/// through to a plain Selected.
		/// </summary>
		PlanSelectionResult GetPlanSelectionResult(IStoragePlan currentPlan, IStoragePlan selectedPlan)
		{
			PlanSelectionResult result = PlanSelectionResult.Selected;
			if (currentPlan.IsEmpty && selectedPlan.IsEmpty)
			{
				return PlanSelectionResult.NoPlan;
			}

			if (selectedPlan.IsEmpty)
			{
				return PlanSelectionResult.Cancelled;
			}

			if (selectedPlan.Equals(currentPlan))
			{
				return PlanSelectionResult.KeepPlan;
			}

			if (currentPlan.IsBackupAllowed && selectedPlan.IsBackupAllowed)
			{
				return PlanSelectionResult.Create(PlanSelectionResult.Selected, SyncTriggers.UserSelectedChangedPlan, false);
			}

			if (currentPlan.IsBackupAllowed && selectedPlan.IsMobileBackupAllowed)
			{
				return PlanSelectionResult.Create(PlanSelectionResult.Selected, SyncTriggers.ConsumerCancelledPlan, true);
			}

			if (currentPlan.IsMobileBackupAllowed && selectedPlan.IsBackupAllowed)
			{
				return PlanSelectionResult.Create(PlanSelectionResult.Selected, SyncTriggers.ConsumerCancelledPlan, true);
			}

			return result;
		}

		void TriggerPlanChange(PlanSelectionResult result)
		{
			// Results other than Selected change nothing; a result that needs a device added
			// resets the device status before the reload.
			if (!result.IsSelected)
			{
				return;
			}

			if(result.IsAddDeviceRequired)
			{
				_appDataContext.ClientStatus.DeviceStatus = DeviceStatus.Unknown;
			}

			// Plans are reloaded on a pool thread without blocking the caller, and
			// AppStatus.PlanChanged is raised only after CurrentUserPlan and the plan list
			// match the server.
			_ = Task.Run(async () =>
			{
				await LoadPlansAsync(_appDataContext.LogInCancellationToken).ConfigureAwait(false);
				_appDataContext.AppStatus.PlanChanged(result);
			});
		}

		bool IsCurrentPlan2TBAndNoUnlimtedIndividual()
		{
			// True only when the current code is "VD2" and no offered plan has code "VLD".
			return CurrentUserPlan.PlanCode == "VD2" && !_allPlans.Any(x => x.PlanCode == "VLD");
		}

		public void ShowPlanChangeNotifiction()
		{
			_toolbarManager.ShowToolbar();
			_appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.FiosUserChangePlanNotification);
		}
		/// <summary>
		/// Unlike FetchPlans, exceptions from the API reach the caller.
		/// </summary>
		public async Task<AccountResponse> FetchAccountResponse(CancellationToken cancellationToken)
		{
			AccountResponse accountResponse = new AccountResponse();
			return await _plansApi.GetAccountResponseAsync(cancellationToken);
		}
	}
}
