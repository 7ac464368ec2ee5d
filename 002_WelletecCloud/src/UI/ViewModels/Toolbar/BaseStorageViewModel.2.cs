using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Principal;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

/// <summary>
/// The three storage view models add nothing to the base; they exist as separate types so each can
/// be resolved and bound to its own view while sharing the same constructor dependencies.
/// </summary>
public class NonVDriveStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
    : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);

/// <summary>
/// Same constructor and behaviour as the base, kept as a distinct type for separate registration.
/// </summary>
public class NonShareableStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
    : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);

/// <summary>
/// Same constructor and behaviour as the base, kept as a distinct type for separate registration.
/// </summary>
public class ShareableStorageViewModel(SyncDataContext syncDataContext, AppSettings appSettings, IStoragePlanProvider plansProvider, IInviteService inviteService, ToolbarManager toolbarManager, IWindowViewManager vmWindowManager)
    : BaseStorageViewModel(syncDataContext, appSettings, plansProvider, inviteService, toolbarManager, vmWindowManager);
