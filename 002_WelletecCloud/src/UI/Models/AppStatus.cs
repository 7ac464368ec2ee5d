/*
 * Tracks the app's state, sync state, login status and backtrack mode as ReactiveUI properties,
 * and coordinates the sync loop through two shared objects: a replaceable login cancellation
 * source and a wait completion source. Trigger methods such as LogOut, PlanChanged,
 * ReinitializeSync and Terminate cancel the running sync and then complete the wait with a
 * trigger. WaitResume is where the loop parks: it returns the first trigger set, or the default
 * trigger on timeout, and then renews both objects for the next round. The Pause, Resume and
 * LogOutAndWait methods can also hand back tasks that finish when an observed state change
 * happens.
 */
using System.Reactive.Linq;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core.HttpClientFactoryBuilder;
using Welletec.Cloud.SharedModel;
using ReactiveUI;
using Splat;

namespace Welletec.Cloud.UI.Models
{
	public class AppStatus : ReactiveObject
	{
		/// <summary>
		/// Not readonly because RenewLoginCancellationToken swaps in a new source; every read,
		/// cancel and swap takes _lockLoginCancellationToken, so a cancel cannot land on a source
		/// while it is being replaced.
		/// </summary>
		private CancellationTokenSource _loginCancellationTokenSource;
		private readonly CancellationTokenSource _appCancellationTokenSource;

		private readonly object _lockLoginCancellationToken = new object();
		public CancellationToken LogInCancellationToken
		{
			get 
			{ 
				lock (_lockLoginCancellationToken)
				{
					// After a renewal this returns the new source's token, so a caller holding an
					// older token has to read this property again.
					return _loginCancellationTokenSource.Token;
				} 
			}
		}

		private readonly SyncWaitCompletionSource _waitCompletionSource;
		/// <summary>
		/// Set only by Terminate and never cleared.
		/// </summary>
		public bool IsTerminating => _appIsTerminating;

		public CancellationToken AppCancellationToken => _appCancellationTokenSource.Token;

		private AppStates _currentAppState;
		public AppStates CurrentAppState
		{
			get => _currentAppState;
			set => this.RaiseAndSetIfChanged(ref _currentAppState, value);
		}

		private SyncStates _currentSyncState;
		public SyncStates CurrentSyncState
		{
			get => _currentSyncState;
			set => this.RaiseAndSetIfChanged(ref _currentSyncState, value);
		}


		private readonly StateStepAwaiter<bool> _loggedOutAwaiter;

		private LoginStatus _loginStatus;
		public LoginStatus LoginStatus
		{
			get => _loginStatus;
			set => this.RaiseAndSetIfChanged(ref _loginStatus, value);
		}

		private bool _appIsTerminating;
		private BacktrackMode _backtrackMode;

		public BacktrackMode BacktrackMode
		{
			get => _backtrackMode;
			set => this.RaiseAndSetIfChanged(ref _backtrackMode, value);
		}

		public AppStatus()
		{
			_loginCancellationTokenSource = new CancellationTokenSource();
			_appCancellationTokenSource = new();
			_waitCompletionSource = new();
			_loginStatus = LoginStatus.Authentication;
			_loggedOutAwaiter = new StateStepAwaiter<bool>();
			// WhenAnyValue also emits the current value on subscription, so LoginStatus is derived
			// from the start as well as on each change. For example, Running maps to LoggedIn,
			// NetworkConfigUpdate maps to LoggingIn, and any state not listed maps to LoggedOut.
			this.WhenAnyValue(x => x.CurrentAppState)
				.Select(currState =>
				{
					var state = currState switch
					{
						AppStates.NetworkConfigUpdate => Models.LoginStatus.LoggingIn,
						AppStates.LoggedIn or AppStates.Running => Models.LoginStatus.LoggedIn,
						AppStates.Authentication => Models.LoginStatus.Authentication,
						_ => Models.LoginStatus.LoggedOut
					};

					if (state != LoginStatus)
					{
						LoginStatus = state;
					}
					return currState;
				})
				.Subscribe(); // Subscribe is required for calls to take effect.

		}

		public void Reset()
		{			
			BacktrackMode = BacktrackMode.None;
			RenewLoginCancellationToken();
			_waitCompletionSource.Renew();
		}

		/// <summary>
		/// The trigger is set before the app token is cancelled, so a loop parked in WaitResume
		/// gets Exit as its result.
		/// </summary>
		public void Terminate()
		{
			LogHost.Log(this).Info("User invoked Exit app. {0}", GetType().Name);
			_appIsTerminating = true;
			CancelSync();
			_waitCompletionSource.TrySetResult(SyncTriggers.Exit);
			_appCancellationTokenSource.Cancel(true);
		}



		public void PlanChanged(PlanSelectionResult result)
		{
			// An unselected plan leaves the sync running and the wait untouched.
			if (!result.IsSelected)
			{
				return;
			}
			LogHost.Log(this).Info("User invoked Plan change. {0}", GetType().Name);
			CancelSync();
			_waitCompletionSource.TrySetResult(result.SyncTrigger);
		}

		public void ReinitializeSync()
		{
			LogHost.Log(this).Info("ReinitializeSync Invoked. {0}", GetType().Name);
			CancelSync();
			_waitCompletionSource.TrySetResult(SyncTriggers.ReInitialize);
		}

		public void SignIn()
		{
			_loggedOutAwaiter.SetStepComplete(true);
		}

		public Task<bool> WaitForSignIn(CancellationToken ct)
		{
			return _loggedOutAwaiter.GetStepAwaiter(ct);
		}

		/// <summary>
		/// Uses the argument-less completion, the same call the WaitResume timeout and Resume make
		/// after a default trigger has been set.
		/// </summary>
		public void SetCompletionSource()
		{
			_waitCompletionSource.TrySetResult();
		}

		public void LogOut()
		{
			LogHost.Log(this).Info("User invoked LogOut. {0}", GetType().Name);
			CancelSync();
			_waitCompletionSource.TrySetResult(SyncTriggers.LogOut);
		}

		public System.Threading.Tasks.Task Pause(bool waitUntilPaused = false)
		{
			LogHost.Log(this).Info("Pause invoked  {0}", GetType().Name);
			var tcs = new TaskCompletionSource<SyncStates>(TaskCreationOptions.RunContinuationsAsynchronously);
			var task = System.Threading.Tasks.Task.CompletedTask;
			// Storing this as the default makes a later argument-less completion, such as from
			// Resume or a WaitResume timeout, return the trigger derived from the sync state at
			// pause time.
			var trigger = SyncStateHelpers.GetPauseExiTrigger(CurrentSyncState);
			_waitCompletionSource.SetDefaultResult(trigger);

			if (waitUntilPaused)
			{
				task = tcs.Task;
				// Subscribed before CancelSync so the move to Paused is not missed. If the state
				// is already Paused, the task completes at once, because WhenAnyValue emits the
				// current value.
				this.WhenAnyValue(x => x.CurrentSyncState)
					.Where(x => x == SyncStates.Paused)
					.Take(1) // Only take the 1st occurence we encounter, auto disposes c
					.Subscribe(x =>
					{
						LogHost.Log(this).Info("Setting State to Task in Pause() : {0}  {1}", x, GetType().Name);

						tcs.SetResult(x);
					});
			}

			CancelSync();

			return task;
		}

		private void CancelSync()
		{
			lock (_lockLoginCancellationToken)
			{
				// Cancel(true) lets the first exception thrown by a registered callback propagate
				// to the caller.
				_loginCancellationTokenSource.Cancel(true);
			}
			HttpClientFactory.CancelPendingRequests();
		}

		private void RenewLoginCancellationToken()
		{
			lock (_lockLoginCancellationToken)
			{
				_loginCancellationTokenSource.Dispose();
				_loginCancellationTokenSource = new CancellationTokenSource();
			}
		}




		public Task EnterBacktrack()
		{
			// Any exception from the cancellation callbacks is logged here, so the returned task
			// still completes normally.
			try
			{
				BacktrackMode = BacktrackMode.Running;
				CancelSync();
			}
			catch (Exception e)
			{
				LogHost.Log(this).Error(e, "Failed to switch to backtrack state.");
			}
			return Task.CompletedTask;
		}

		public Task LeaveBacktrack()
		{
			try
			{
				BacktrackMode = BacktrackMode.Leaving;
			}
			catch (Exception e)
			{
				LogHost.Log(this).Error(e, "Failed to properly leave backtrack state.");
			}
			return Task.CompletedTask;
		}
		public async Task<SyncTriggers> WaitResume(TimeSpan timeout, SyncTriggers timeoutTrigger)
		{
			LogHost.Log(this).Debug("In ContinueWith - WaitResume() : {0}", GetType().Name);
			// Starts the wait with a fresh, uncancelled token, since a trigger method may have
			// cancelled the previous one.
			RenewLoginCancellationToken();
			_waitCompletionSource.SetDefaultResult(timeoutTrigger);

			CancellationTokenSource? timeoutCancellation = null;
			if (timeout != Timeout.InfiniteTimeSpan)
			{
				timeoutCancellation = new();
				// On expiry this completes the wait with timeoutTrigger; for example, with a
				// 30-second timeout and no other trigger, the method returns timeoutTrigger. With
				// an infinite timeout, only a trigger method ends the wait.
				timeoutCancellation.Token.Register(() => _waitCompletionSource.TrySetResult());
				timeoutCancellation.CancelAfter(timeout);
			}
			var trigger = await _waitCompletionSource.Task
				.ConfigureAwait(false);
			timeoutCancellation?.Dispose();

			// The completion source is renewed so the next WaitResume does not return at once with
			// this trigger, and the token is renewed because the trigger methods cancelled it.
			_waitCompletionSource.Renew();
			RenewLoginCancellationToken();


			return trigger;
		}

		public Task Resume(bool waitUntilResumed = false)
		{
			TaskCompletionSource<SyncStates> tcs;
			Task task = Task.CompletedTask;
			LogHost.Log(this).Info($"Resume invoked : Trigger to {_waitCompletionSource.DefaultResult}");
			if (waitUntilResumed)
			{
				tcs = new TaskCompletionSource<SyncStates>(TaskCreationOptions.RunContinuationsAsynchronously);
				task = tcs.Task;
				// Completes on the first sync state other than Paused, which is immediately if the
				// state is already not Paused.
				this.WhenAnyValue(x => x.CurrentSyncState)
					.Where(x => x != SyncStates.Paused)
					.Take(1) // Only take the 1st occurence we encounter, auto disposes c
					.Subscribe(x =>
					{
						LogHost.Log(this).Info("Setting State to Task in Resume() : {0}  {1}", x, GetType().Name);

						tcs.SetResult(x);
					});
			}
			// Resumes with whatever default was last set, typically the trigger Pause stored.
			_waitCompletionSource.TrySetResult();
			return task;
		}

		public Task<AppStates> LogOutAndWait()
		{
			CancelSync();
			// RunContinuationsAsynchronously keeps awaiting code from running inline inside the
			// CurrentAppState change notification.
			var tcs = new TaskCompletionSource<AppStates>(TaskCreationOptions.RunContinuationsAsynchronously);
			var task = tcs.Task;
			// Subscribed before the LogOut trigger is set so the return to sign-in cannot happen
			// unobserved.
			this.WhenAnyValue(x => x.CurrentAppState)
				.Where(x => x == AppStates.Authentication)
				.Take(1) // Only take the 1st occurence we encounter, auto disposes c
				.Subscribe(x =>
				{
					tcs.SetResult(x);
				});
			_waitCompletionSource.TrySetResult(SyncTriggers.LogOut);
			return task;
		}

	}
}
