/*
 * Backs the recent files list. It exposes the upload collection from the file-level progress
 * service and pages through it with a moving start index. On activation it subscribes to the
 * syncing phase, the top sys tray notification, item failures, the first in-progress item and the
 * last-sync timestamps. Each subscription is observed on the main scheduler and disposed with the
 * activation. The two notification sources are merged into one notification, which OnNotification
 * turns into Error, Loading or Done.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class RecentFileListViewModel : BaseViewModel
	{
		private const int PageSize = 100;
		private DateTime? _lastSync;
		private DisplayProgress _firstInProgressItem;
		private readonly AppDataContext _appContext;
		private readonly ISyncProgressService _fileProgressService;
		private readonly IPlatform _platform;
		private readonly ClientStatus _clientStatus;
		private readonly ISysTrayNotifications _sysTrayNotifications;
		private readonly IFileLevelProgressService _fileLevelProgressService;
		private readonly TooltipManager _tooltipManager;
		private SyncStates _currentSyncState;
		private int _currentStartIndex;
		private int _itemCount;
		private bool _isLoaded;

		public ReadOnlyObservableCollection<DisplayProgress> UploadCollection => _fileLevelProgressService.UploadCollection;
		public ReactiveCommand<Unit, Unit> OnNextCommand { get; }
		public ReactiveCommand<Unit, Unit> OnPreviousCommand { get; }

		public DisplayProgress FirstInProgressItem
		{
			get => _firstInProgressItem;
			set
			{
				this.RaiseAndSetIfChanged(ref _firstInProgressItem, value);
			}
		}

		public DateTime? LastSync
		{
			get => _lastSync;
			set
			{
				this.RaiseAndSetIfChanged(ref _lastSync, value); ;
			}
		}
		public SyncStates CurrentSyncState
		{
			get => _currentSyncState;
			set
			{
				this.RaiseAndSetIfChanged(ref _currentSyncState, value);
			}
		}

		/// <summary>
		/// Paging uses _currentStartIndex against PageSize 100; with ItemCount 150 and start 0,
		/// IsLastPage is false (150 &lt; 100 is false).
		/// </summary>
		public bool IsFirstPage => _currentStartIndex <= PageSize;
		public bool IsLastPage => _fileLevelProgressService.ItemCount < PageSize + _currentStartIndex;
		public bool IsNextPageAvailable
		{
			get
			{
				int offset = 20;
				// Next is available only while start + 80 is below the item count: at start 0 with
				// 150 items, 80 < 150 gives true; at start 90, 170 >= 150 gives false.
				if ((_currentStartIndex + PageSize - offset) >= _fileLevelProgressService.ItemCount)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True only once the start index exceeds 100.
		/// </summary>
		public bool IsPreviousPageAvailable => (_currentStartIndex - PageSize) > 0;
		public int PageCount { get; private set; }

		public int ItemsCount
		{
			get => _itemCount;
			set => this.RaiseAndSetIfChanged(ref _itemCount, value);
		}

		public bool IsLoaded
		{
			get => _isLoaded;
			private set => this.RaiseAndSetIfChanged(ref _isLoaded, value);
		}

		public ReactiveCommand<DisplayProgress, Unit> OpenFolderCommand { get; private set; }

		public RecentFileListViewModel(IFileLevelProgressService fileLevelProgressService,
			ISyncProgressService fileProgressService,
			AppDataContext appContext,
			IPlatform platform,
			ClientStatus clientStatus,
			TooltipManager tooltipManager)
		{
			_fileLevelProgressService = fileLevelProgressService;
			_appContext = appContext;
			_fileProgressService = fileProgressService;
			_platform = platform;
			_clientStatus = clientStatus;
			_sysTrayNotifications = clientStatus.SysTrayNotifications;
			_tooltipManager = tooltipManager;

			OnNextCommand = ReactiveCommand.Create(OnNextPage);
			OnPreviousCommand = ReactiveCommand.Create(OnPreviousPage);
		}

		protected override void OnActivated(CompositeDisposable disposables)
		{
			// Each activation restarts paging at the first item.
			_currentStartIndex = 0;
			this.Log().Debug("OnActivated RecentFileListViewModel");
			// Only VDrive plans react to syncing-phase changes; the phase is mapped to a
			// notification and the higher of it and the top sys tray notification wins.
			this.WhenAnyValue(x => x._fileProgressService.SyncingPhase)
						.Where(x => _clientStatus.CurrentPlanInfo.IsVDrive)
						.Select(x => x.ToNotification().GetHigher(_sysTrayNotifications.TopActiveNotification))
						.ObserveOnMainScheduler()
						.Subscribe(OnNotification)
						.DisposeWith(disposables);
			// Recomputes the same combination when the top notification changes, so a change in
			// either source updates the state.
			this.WhenAnyValue(x => x._sysTrayNotifications.TopActiveNotification)
				.Select(x => _fileProgressService.SyncingPhase.ToNotification().GetHigher(x))
				.ObserveOnMainScheduler()
				.Subscribe(OnNotification)
				.DisposeWith(disposables);
			this.WhenAnyValue(x => x._fileLevelProgressService.AnyItemFailed)
			   .ObserveOnMainScheduler()
			   .Subscribe(d =>
			   {
				   // A failure forces Error, but a return to false does not clear it here;
				   // OnNotification re-evaluates on the next notification.
				   if (d)
				   {
					   CurrentSyncState = SyncStates.Error;
				   }
			   })
			   .DisposeWith(disposables);
			this.WhenAnyValue(x => x._fileLevelProgressService.FirstInProgressItem)
				.ObserveOnMainScheduler()
				.Subscribe((d) => { FirstInProgressItem = d; })
				.DisposeWith(disposables);
			_tooltipManager.ShowTooltip();
			this.WhenAnyValue(x => x._appContext.UserSettings.LastSynced, x => x._appContext.UserSettings.LastPartialSynced, (ls, lp) => (ls, lp))
						.DistinctUntilChanged()
						.ObserveOnMainScheduler()
						.Subscribe((d) =>
						{
							var (ls, lp) = d;
							// Prefers the full sync time when it is set and not older than the
							// partial one, otherwise the partial time if set and not older; e.g.
							// full 10:00 and partial 10:05 fail the first test and give 10:05, and
							// both MinValue gives null.
							LastSync = (ls != DateTime.MinValue && lp <= ls) ? ls : null;
							if (!LastSync.HasValue)
							{
								LastSync = (lp != DateTime.MinValue && lp >= ls) ? lp : null;
							}
						})
						.DisposeWith(disposables);
			OpenFolderCommand = ReactiveCommand.Create<DisplayProgress>(OpenFolderImpl);
			CurrentSyncState = SyncStates.Loading;
		}

		protected override void OnDeactivated()
		{
			this.Log().Debug("Deactivated RecentFileListViewModel ");
		}

		public void OnNextPage()
		{
			int offset = 10;
			// Steps forward by 90, so consecutive pages overlap by 10 items; with 150 items, start
			// 0 moves to 90, and from 90 the next index 180 is past the end, so it stays.
			int nextIndex = _currentStartIndex + PageSize - offset;
			if (nextIndex >= _fileLevelProgressService.ItemCount)
			{
				return;
			}
			else
			{
				_currentStartIndex = nextIndex;
			}
		}

		public void OnPreviousPage()
		{
			int pageStartIndex = _currentStartIndex - PageSize;
			if (_currentStartIndex <= 0)
			{
				return;
			}
			else
			{
				// Steps back by 100 and clamps at zero, so from start 90 it returns to 0.
				_currentStartIndex = pageStartIndex <= 0 ? 0 : pageStartIndex;
			}
		}

		public void LoadAllPages()
		{
		}

		private void OpenFolderImpl(DisplayProgress progressItem)
		{
			// The metric is recorded even when the item has no path; the folder is opened only for
			// a non-empty path.
			this.CreateSingleEventInfo(MetricsEvent.RecentTab,
				(MetricsEventProperties.ACTION, Constants.OPEN_FILE));
			var filename = progressItem.FullPath;
			if (!string.IsNullOrEmpty(filename))
			{
				_platform.OpenFolderHighlightFile(filename);
			}
		}

		private void OnNotification(SysTrayToastNotification notification)
		{
			// Checks run in priority order: blocking notifications or any failed item give Error
			// before any Loading case is considered.
			if ((Enumeration)notification == SysTrayToastNotification.NoInternetConnection
				|| (Enumeration)notification == SysTrayToastNotification.SyncPaused
				|| (Enumeration)notification == SysTrayToastNotification.DailyUploadLimitBreached
				|| _fileLevelProgressService.AnyItemFailed)
			{
				CurrentSyncState = SyncStates.Error;
			}
			else if ((Enumeration)notification == SysTrayToastNotification.CheckFileUpdates
				|| (Enumeration)notification == SysTrayToastNotification.SyncingAfterPause)
			{
				CurrentSyncState = SyncStates.Loading;
			}
			else if (notification.IsUploadInProgress || _appContext.UserSettings.IsInitialSync)
			{
				CurrentSyncState = SyncStates.Loading;
			}
			else
			{
				CurrentSyncState = SyncStates.Done;
			}
		}
	}
}
