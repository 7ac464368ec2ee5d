using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// A folder in the what-to-back-up tree: its check state (null when only some subfolders are
    /// checked), its subfolders, loaded on demand, and the size of what it would back up.
    /// </summary>
    public class DirectoryViewModel : ReactiveObject, IEnableLogger
    {
        private ObservableCollection<DirectoryViewModel> _files = new ObservableCollection<DirectoryViewModel>();
        private Dictionary<string, bool> _selections = new Dictionary<string, bool>();
        private bool? _isChecked = false;
        private bool _isEnabled = true;
        private bool _isDirty;
        private string _path;
        private long _size;
        private bool _isLoaded;

        public DirectoryViewModel(string path)
        {
            _path = path;
        }

        public DirectoryViewModel(DirectoryInfo directory)
            : this(directory.FullName)
        {
        }

        /// <summary>
        /// A node for the same folder with the same check state, subfolders and selections.
        /// </summary>
        public DirectoryViewModel(DirectoryViewModel source)
            : this(source.Path)
        {
            _isChecked = source.IsChecked;
            _isEnabled = source.IsEnabled;
            _selections = new Dictionary<string, bool>(source.Selections);
            _files = source.Files;
            _isLoaded = source.Files.Any();
            _size = source.Size;
        }

        public DirectoryViewModel Parent { get; set; }

        public string Path
        {
            get => _path;
            set
            {
                this.RaiseAndSetIfChanged(ref _path, value);
                this.RaisePropertyChanged(nameof(Name));
            }
        }

        public virtual string Name => System.IO.Path.GetFileName(Path);

        public ObservableCollection<DirectoryViewModel> Files
        {
            get => _files;
            set => this.RaiseAndSetIfChanged(ref _files, value);
        }

        /// <summary>
        /// Check state chosen per folder path below this node (true: included).
        /// </summary>
        public Dictionary<string, bool> Selections
        {
            get => _selections;
            set => this.RaiseAndSetIfChanged(ref _selections, value);
        }

        public bool? IsChecked
        {
            get => _isChecked;
            private set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        /// <summary>
        /// The check state was changed by the user and not saved yet.
        /// </summary>
        public virtual bool IsDirty
        {
            get => _isDirty;
            set => this.RaiseAndSetIfChanged(ref _isDirty, value);
        }

        public bool IsAnyDirtyRecursive => IsDirty || Files.AnyDirtyRecursive();

        /// <summary>
        /// The virtual file provider (another cloud client) that owns the folder, if any.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Bytes the folder would back up.
        /// </summary>
        public long Size
        {
            get => _size;
            set => this.RaiseAndSetIfChanged(ref _size, value);
        }

        public DirectoryViewModel FindTopParent()
        {
            var node = this;
            while (node.Parent != null)
            {
                node = node.Parent;
            }

            return node;
        }

        /// <summary>
        /// Checks or unchecks the folder.
        /// </summary>
        /// <param name="value">The new state.</param>
        /// <param name="includeChildren">The loaded subfolders take the same state.</param>
        /// <param name="isFileBackupEnabled">Whether nodes that are files (not folders) take the state too.</param>
        /// <param name="calculateRequiredStorage">Tells bound views that the required storage changed.</param>
        /// <param name="calculateAvailableStorage">Tells bound views that the available storage changed.</param>
        /// <param name="baseEnabledState">The subfolders take this folder's enabled state.</param>
        /// <param name="ignoreAncestors">The parents' state is left as it is.</param>
        /// <param name="ignoreDescendants">The subfolders' state is left as it is.</param>
        public void SetIsChecked(bool? value, bool includeChildren = true, bool isFileBackupEnabled = false,
            bool calculateRequiredStorage = false, bool calculateAvailableStorage = false, bool baseEnabledState = false,
            bool ignoreAncestors = false, bool ignoreDescendants = false)
        {
            if (IsChecked != value)
            {
                IsChecked = value;
                IsDirty = true;
            }

            if (includeChildren && !ignoreDescendants && value.HasValue)
            {
                foreach (var child in Files.ToList())
                {
                    if (baseEnabledState)
                    {
                        child.IsEnabled = IsEnabled;
                    }

                    if (isFileBackupEnabled || Directory.Exists(child.Path))
                    {
                        child.SetIsChecked(value, true, isFileBackupEnabled, false, false, baseEnabledState, ignoreAncestors: true);
                    }
                }
            }

            if (!ignoreAncestors)
            {
                Parent?.UpdateCheckStateFromChildren();
            }

            if (calculateRequiredStorage || calculateAvailableStorage)
            {
                this.RaisePropertyChanged(nameof(Size));
            }
        }

        /// <summary>
        /// Loads the subfolders of this folder, once; each takes its state from the selections of
        /// the tree, or this folder's state.
        /// </summary>
        /// <param name="inheritCheckState">Subfolders without a selection take this folder's state;
        /// otherwise they start unchecked.</param>
        public void LoadFirstLevelDescendants(bool inheritCheckState)
        {
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;
            var selections = FindTopParent().Selections;
            var children = new List<DirectoryViewModel>();
            foreach (var directory in GetSubdirectories(Path))
            {
                var child = new DirectoryViewModel(directory) { Parent = this, IsEnabled = IsEnabled };
                child._isChecked = selections.TryGetValue(directory.FullName, out var selected)
                    ? selected
                    : inheritCheckState && IsChecked == true;
                children.Add(child);
            }

            foreach (var child in children)
            {
                Files.Add(child);
            }
        }

        public void LoadDescendants(bool deep, CancellationToken cancellationToken = default)
        {
            LoadFirstLevelDescendants(true);
            if (!deep)
            {
                return;
            }

            foreach (var child in Files.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                child.LoadDescendants(true, cancellationToken);
            }
        }

        public Task LoadDescendantsAsync(bool deep)
        {
            return Task.Run(() => LoadDescendants(deep));
        }

        /// <summary>
        /// Sets the size of this folder and of its loaded subfolders from the measured files.
        /// </summary>
        public Task CalculateDirectorySize(List<FileSizeModel> files)
        {
            return Task.Run(() => SetSize(files));
        }

        private void SetSize(IReadOnlyCollection<FileSizeModel> files)
        {
            var prefix = Path.EndsWith(System.IO.Path.DirectorySeparatorChar) ? Path : Path + System.IO.Path.DirectorySeparatorChar;
            var own = files.Where(f => f.FilePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            Size = own.Sum(f => f.FileSize);
            foreach (var child in Files.ToList())
            {
                child.SetSize(own);
            }
        }

        private void UpdateCheckStateFromChildren()
        {
            if (!Files.Any())
            {
                return;
            }

            bool? state;
            if (Files.All(f => f.IsChecked == true))
            {
                state = true;
            }
            else if (Files.All(f => f.IsChecked == false))
            {
                state = false;
            }
            else
            {
                state = null;
            }

            if (IsChecked != state)
            {
                IsChecked = state;
                IsDirty = true;
            }

            Parent?.UpdateCheckStateFromChildren();
        }

        private IEnumerable<DirectoryInfo> GetSubdirectories(string path)
        {
            try
            {
                return new DirectoryInfo(path).EnumerateDirectories()
                    .Where(d => !d.Attributes.HasFlag(FileAttributes.Hidden)
                             && !d.Attributes.HasFlag(FileAttributes.System)
                             && !d.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    .ToList();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                this.Log().Warn(ex, $"Cannot list the folders of {path}.");
                return Enumerable.Empty<DirectoryInfo>();
            }
        }
    }
}
