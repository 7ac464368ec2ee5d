/*
 * Exposes the CommandItemManager's tray context menu items as a read-only observable collection
 * for the tray menu view.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class SysTrayContextMenuViewModel : ReactiveViewModel, IEnableLogger
    {
        readonly CommandItemManager _commandItemManager;

        ReadOnlyObservableCollection<CommandItem> _sysTrayContextMenuItems;
        public ReadOnlyObservableCollection<CommandItem> SysTrayContextMenuCommands => _sysTrayContextMenuItems;

        readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public SysTrayContextMenuViewModel(CommandItemManager commandItemManager)
        {
            _commandItemManager = commandItemManager;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Bind fills the collection from the DynamicData source and keeps it in sync, and the
            // empty Subscribe is needed to start the pipeline. The subscription is held in
            // _subscriptions, which lives as long as the object rather than one activation. The
            // collection stays null until OnActivate runs.
            _commandItemManager.SysTrayContextMenuCommands
                .Connect()
                .Bind(out _sysTrayContextMenuItems)
                .Subscribe()
                .DisposeWith(_subscriptions);
        }
    }
}
