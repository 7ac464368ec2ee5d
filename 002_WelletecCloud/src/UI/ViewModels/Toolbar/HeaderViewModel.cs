/*
 * Exposes the toolbar header's command items. Each named command is looked up once from the
 * command item manager in the constructor. The header and context-menu lists are bound from the
 * manager's live collections on every activation, receive their updates on the main scheduler, and
 * stop following the source when that activation's disposables are disposed. Until the first
 * activation the two list properties are null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using DynamicData;
using System.Reactive.Disposables;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class HeaderViewModel : BaseViewModel
{
    /// <summary>
    /// Kept so each activation can bind to the manager's collections again.
    /// </summary>
    private readonly CommandItemManager _commandItemManager;
    private ReadOnlyObservableCollection<CommandItem> _contextMenuItems;
    private ReadOnlyObservableCollection<CommandItem> _headerCommandItems;

    public ReadOnlyObservableCollection<CommandItem> ContextMenuCommands => _contextMenuItems;
    
    public ReadOnlyObservableCollection<CommandItem> HeaderCommands => _headerCommandItems;

    public CommandItem SignCommand { get; }
    public CommandItem HomeCommand { get; }
    public CommandItem BellCommand { get; }
    public CommandItem ThreeDotsCommand { get; }
    public CommandItem SelectFilesCommand { get; }
    public CommandItem SignOutCommand { get; }
    public CommandItem OpenExplorerCommand { get; }
    public CommandItem OpenInWebCommand { get; }
    public CommandItem PauseCommand { get; }
    public CommandItem ResumeCommand { get; }
    public CommandItem BacktrackCommand { get; }
    public CommandItem HelpCommand { get; }
    public CommandItem SettingsCommand { get; }
    public CommandItem UninstallCommand { get; }
    public CommandItem QuitCommand { get; }
    public CommandItem UpdateCommand { get; }

    public HeaderViewModel(CommandItemManager commandItemManager, AppDataContext appDataContext)
    {
        _commandItemManager = commandItemManager;
        // Each command is fetched once by its string key; changing a key changes which command the
        // property holds.
        SignCommand = commandItemManager.GetCommand("SignIn");
        HomeCommand = commandItemManager.GetCommand("Home");
        BellCommand = commandItemManager.GetCommand("Bell");
        SelectFilesCommand = commandItemManager.GetCommand("SelectFiles");
        ThreeDotsCommand = commandItemManager.GetCommand("ThreeDots");
        SignOutCommand = commandItemManager.GetCommand("SignOut");
        OpenExplorerCommand = commandItemManager.GetCommand("OpenExplorer");
        OpenInWebCommand = commandItemManager.GetCommand("OpenInWeb");
        PauseCommand = commandItemManager.GetCommand("Pause");
        ResumeCommand = commandItemManager.GetCommand("Resume");
        BacktrackCommand = commandItemManager.GetCommand("Backtrack");
        // The key "HelpSupprt" is used exactly as it stands.
        HelpCommand = commandItemManager.GetCommand("HelpSupprt");
        SettingsCommand = commandItemManager.GetCommand("Settings");
        UninstallCommand = commandItemManager.GetCommand("Uninstall");
        QuitCommand = commandItemManager.GetCommand("Quit");
        UpdateCommand = commandItemManager.GetCommand("Update");
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // Connect streams the manager's change sets and Bind applies them to a read-only
        // collection stored in the backing field. The empty Subscribe is what starts the pipeline;
        // without it the list would never fill.
        _commandItemManager
            .ContextMenuCommands
            .Connect()
            .ObserveOnMainScheduler()
            .Bind(out _contextMenuItems)
            .Subscribe()
            .DisposeWith(disposables);
        // Same pipeline for the header commands. Each activation puts a new collection into the
        // field.
        _commandItemManager
            .HeaderCommands
            .Connect()
            .ObserveOnMainScheduler()
            .Bind(out _headerCommandItems)
            .Subscribe()
            .DisposeWith(disposables);
    }
}
