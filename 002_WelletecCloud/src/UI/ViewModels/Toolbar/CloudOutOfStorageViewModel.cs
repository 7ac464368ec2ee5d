/*
 * Toolbar card shown when cloud storage is full. A notification sets IsOwner from its "IsOwner"
 * property, with true passed as the fallback. See plans closes the toolbar and opens the storage
 * provider's change-plan flow instead of running the base action.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System.Reactive.Disposables;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class CloudOutOfStorageViewModel : BaseUserPlansViewModel, INotificationViewModel
    {
        readonly ToolbarManager _toolbarManager;

        readonly IStoragePlanProvider _storagePlanProvider;

        bool _isOwner;
        public bool IsOwner
        {
            get => _isOwner;
            set => this.RaiseAndSetIfChanged(ref _isOwner, value);
        }

        public CloudOutOfStorageViewModel(IStoragePlanProvider storagePlanProvider, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager, CommandItemActions commandItemActions) : base(vmWindowManager, commandItemActions)
        {
            _toolbarManager = toolbarManager;
            _storagePlanProvider = storagePlanProvider;
        }

        public void OnNotification(SysTrayToastNotification notification)
        {
            IsOwner = notification.GetProperty("IsOwner", true);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated CloudOutOfStorageViewModel");
            base.OnActivated(disposables);
        }

        /// <summary>
        /// Does not call base, so CommandItemActions.OnSeePlans is not run here. The toolbar is
        /// closed first, then the change-plan presentation is awaited.
        /// </summary>
        protected override async void OnSeePlans()
        {
            _toolbarManager.CloseToolbar();
            await _storagePlanProvider.PresentPlansForChangePlanAsync();
        }
    }
}
