/*
 * Wraps a stored SyncRoot as the top node of a folder-selection tree. It loads the root's
 * settings, filling in defaults, tracks which subfolders are chosen, and writes edits back through
 * ToSyncRoot. The shared state is Selections, which maps a full path to true when that path is
 * included. The constructor fills it from the inverted exclusions and UpdateSelectionsAsync
 * rebuilds it from another directory view model's checked tree. GetSelectedFolders and
 * GetRequiredStorageAsync read it to list the included folders or to skip unchecked ones when
 * measuring size.
 */
#region

using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Welletec.Cloud.Core;
using Welletec.CrossCutting;
using Splat;

#endregion

namespace Welletec.Cloud.UI.ViewModels;

public class RootDirectoryViewModel : DirectoryViewModel, IEnableLogger
{
    private readonly ObservableAsPropertyHelper<string> _name;
    private readonly SyncRoot _syncRoot;
    private bool _active;
    private UpdateFrequency _frequency;
    private bool _frozen;
    private TransferMode _transferMode;

    public RootDirectoryViewModel(SyncRoot syncRoot, Repository repository, Dictionary<string, bool> exclusions) :
        base(syncRoot.Path)
    {
        Parent = null;

        _syncRoot = syncRoot;
        Path = syncRoot.Path;
        Active = syncRoot.Active;
        Frozen = syncRoot.Frozen;
        // None means unset, so a root with no stored values starts with LocalToServerSimple and
        // EveryFiveMinutes.
        _transferMode = syncRoot.TransferMode == TransferMode.None ? TransferMode.LocalToServerSimple : syncRoot.TransferMode;
        _frequency = syncRoot.Frequency == UpdateFrequency.None ? UpdateFrequency.EveryFiveMinutes : syncRoot.Frequency;
        Repository = new RepositoryViewModel(repository, syncRoot.RepositoryName, _syncRoot.IsStored());

        // Name follows Path and holds its last segment, so a path ending in Documents gives
        // "Documents".
        this.WhenAnyValue(x => x.Path)
            .Select(x => x switch
            {
                "" => x, // the root of the machine has no GetFileName()
                _ => System.IO.Path.GetFileName(x)
            })
            .ToProperty(this, x => x.Name, out _name);

        IsPartiallySelected = syncRoot.IsPartiallySelected;
        var defaultCheckState = Active;
        if (IsPartiallySelected)
        {
            // The incoming map marks excluded paths with true, so each value is inverted to get
            // the checked state. An entry for the root path itself overrides Active as the
            // starting check state.
            Selections = exclusions.ToDictionary(kv => kv.Key, kv => !kv.Value);
            if (Selections.TryGetValue(Path, out var isChecked))
            {
                defaultCheckState = isChecked;
            }
        }

        if (_syncRoot.IsStored())
        {
            SetIsChecked(defaultCheckState, true, true, false, true, true);
        }
    }

    public bool Active
    {
        get => _active;
        set
        {
            // IsDirty is raised on every set, even when RaiseAndSetIfChanged found no change.
            this.RaiseAndSetIfChanged(ref _active, value);
            this.RaisePropertyChanged(nameof(IsDirty));
        }
    }

    public bool Frozen
    {
        get => _frozen;
        set => this.RaiseAndSetIfChanged(ref _frozen, value);
    }

    public string RepositoryName => Repository.RepositoryName;

    public UpdateFrequency Frequency
    {
        get => _frequency;
        set
        {
            this.RaiseAndSetIfChanged(ref _frequency, value);
            this.RaisePropertyChanged(nameof(IsDirty));
        }
    }

    public TransferMode TransferMode
    {
        get => _transferMode;
        set
        {
            if (_transferMode == value)
            {
                return;
            }

            // Keeps the requested mode, because the checks below may rewrite value.
            var oldValue = value;
            // Switching on ServerToLocal makes it the only mode: from LocalToServerSimple, a
            // request for LocalToServerSimple|ServerToLocal becomes ServerToLocal.
            if (!_transferMode.HasFlag(TransferMode.ServerToLocal) && value.HasFlag(TransferMode.ServerToLocal))
            {
                value = TransferMode.ServerToLocal;
            }

            // Leaving ServerToLocal: if the request adds a LocalToServer mode, ServerToLocal is
            // unset. From ServerToLocal, a request for ServerToLocal|LocalToServerVersioning
            // becomes LocalToServerVersioning.
            if (_transferMode.HasFlag(TransferMode.ServerToLocal))
            {
                if (value.HasFlag(TransferMode.LocalToServerSimple) ||
                    value.HasFlag(TransferMode.LocalToServerVersioning))
                {
                    value = value.Unset(TransferMode.ServerToLocal);
                }
            }

            // An empty request keeps the current mode, so a root never drops to None once the
            // constructor has set a mode.
            if (value == TransferMode.None)
            {
                value = _transferMode;
            }

            if (_transferMode == value && value == oldValue)
            {
                return;
            }

            // These events are raised even when coercion led back to the current mode, for example
            // after a None request, so listeners re-read the kept value.
            this.RaisePropertyChanging(nameof(TransferMode));

            _transferMode = value;

            this.RaisePropertyChanged(nameof(TransferMode));
            this.RaisePropertyChanged(nameof(IsDirty));
        }
    }

    public RepositoryViewModel Repository { get; }

    public bool IsPartiallySelected { get; private set; }

    /// <summary>
    /// Writes the edited values into the same SyncRoot instance given to the constructor and
    /// returns it; Frozen is not copied back.
    /// </summary>
    public SyncRoot ToSyncRoot()
    {
        _syncRoot.Active = Active;
        _syncRoot.RepositoryName = RepositoryName;
        _syncRoot.Path = Path;
        _syncRoot.TransferMode = TransferMode;
        _syncRoot.Frequency = Frequency;
        _syncRoot.IsPartiallySelected = IsPartiallySelected;

        return _syncRoot;
    }

    public async Task<List<FileSizeModel>> GetRequiredStorageAsync()
    {
        // Paths marked unchecked in Selections become the set of folders the size scan leaves out.
        HashSet<string> exclusions =
            Selections
                .Where(kv => !kv.Value)
                .Select(kv => kv.Key)
                .ToHashSet();

        var sizeList = await DirectoryHelpers.GetBackupDirectorySizeAsync(Path, exclusions).ConfigureAwait(false);

        return sizeList;
    }

    public void UpdatePropertiesForThirdPartyRoots(Dictionary<string, bool> selections)
    {
        Active = true;
        IsPartiallySelected = true;
        IsDirty = true;
        UpdateSelections(selections);
    }

    private void UpdateSelections(Dictionary<string, bool> selections)
    {
        // Remove before Add overwrites an existing key rather than letting Add throw on a
        // duplicate path.
        foreach (var exc in selections)
        {
            Selections.Remove(exc.Key);
            Selections.Add(exc.Key, exc.Value);
        }
    }

    public void AddDefaultSelectiosByThirdPartyRoots(Dictionary<string, bool> selections)
    {
        UpdateSelections(selections);
    }

    public async Task UpdateSelectionsAsync(DirectoryViewModel newSelectionsDirectoryVM)
    {
        var isChecked = newSelectionsDirectoryVM.IsChecked.GetValueOrDefault();
        SetIsChecked(isChecked, false, false, false, false, false);
        Files = newSelectionsDirectoryVM.Files;
        var folderSelections = await GetFolderSelectionsAsync();

        // Active is true if the root or any folder is checked; the root is partial only when
        // something is also unchecked. For example, an unchecked root with one checked child gives
        // both true and keeps the full map, while a fully checked tree stores an empty map.
        Active = isChecked || folderSelections.Any(kv => kv.Value);
        IsPartiallySelected = Active && folderSelections.Any(kv => !kv.Value);

        Selections = IsPartiallySelected ? folderSelections : new Dictionary<string, bool>();
        IsDirty = Active && newSelectionsDirectoryVM.IsAnyDirtyRecursive;
    }

    /// <summary>
    /// Returns only Path when the whole root is selected. Otherwise it returns every checked key in
    /// Selections, adding Path if it is not already there.
    /// </summary>
    public List<string> GetSelectedFolders()
    {
        var result = new List<string> { Path };
        if (!IsPartiallySelected)
        {
            return result;
        }

        // We can skip the nested first level folder from selections.
        // In other words, we don't need to remove the
        // nested folder if it belong to our own tree.
        result = Selections
            .Where(kv => kv.Value)
            .Select(kv => kv.Key)
            .ToList();

        if (!result.Contains(Path))
        {
            result.Add(Path);
        }

        return result;
    }

    /// <summary>
    /// Builds a full-path to checked-state map of the root and every node in Files. For nodes whose
    /// children were never loaded, it reads subfolders from disk so those still get entries.
    /// </summary>
    private async Task<Dictionary<string, bool>> GetFolderSelectionsAsync()
    {
        // Always run on a background thread so the UI thread is free
        return await Task.Run(() =>
        {
            var result = new Dictionary<string, bool>
            {
                { Path, IsChecked.GetValueOrDefault() }
            };

            var allItems = Files
                .Flatten(f => f)
                .ToList();

            foreach (var item in allItems)
            {
                // Dictionary.Add throws on a repeated key, so each path must appear once across
                // the flattened tree and the disk listings.
                result.Add(item.Path, item.IsChecked.GetValueOrDefault());

                if (!item.Files.Any())
                {
                    // The directory didn't have files, so we would not have the nested folders.
                    // Let's get the nested folders and mark their default selections
                    var nestedFolders = DirectoryHelpers.GetDirectories(item.Path);
                    foreach (var nestedFolder in nestedFolders)
                    {
                        // A subfolder read from disk inherits its parent's state unless Selections
                        // already holds an explicit choice for it.
                        var isIncluded = item.IsChecked.GetValueOrDefault();
                        if (Selections.TryGetValue(nestedFolder.FullName, out var b))
                        {
                            isIncluded = b;
                        }

                        result.Add(nestedFolder.FullName, isIncluded);
                    }
                }
            }

            return result;
        });
    }
}
