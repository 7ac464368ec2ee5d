/*
 * Edits one SyncRoot through bindable copies of its path, repository name, active and frozen
 * flags, transfer mode and update frequency. The wrapped root stays unchanged until ToSyncRoot
 * writes the copies into it. Reset copies its values back, and IsDirty reports pending edits only
 * for stored roots.
 */
namespace Welletec.Cloud.UI.ViewModels
{
    using ReactiveUI;
    using Welletec.Cloud.Core;

    public class SyncRootViewModel : ReactiveObject
    {
        private readonly SyncRoot _syncRoot;

        private bool _active;
        private bool _frozen;
        private string _path;
        private string _repositoryName;
        private bool _selective;
        private TransferMode _transferMode;
        private UpdateFrequency _updateFrequency;

        public SyncRootViewModel(SyncRoot syncRoot)
        {
            // syncRoot must not be null, because its fields are read directly here.
            _path = syncRoot.Path;
            _active = syncRoot.Active;
            _repositoryName = syncRoot.RepositoryName;
            // Selective always starts false, and Reset, IsDirty and ToSyncRoot do not use it.
            _selective = false;
            _syncRoot = syncRoot;
            _frozen = syncRoot.Frozen;
            _transferMode = syncRoot.TransferMode;
            _updateFrequency = syncRoot.Frequency;
        }

        public bool Active
        {
            get => _active;
            set => this.RaiseAndSetIfChanged(ref _active, value);
        }

        public bool Frozen
        {
            get => _frozen;
            set => this.RaiseAndSetIfChanged(ref _frozen, value);
        }

        /// <summary>
        /// True when the edited Active flag is on while the wrapped root is still inactive, such as
        /// a root switched on but not yet saved.
        /// </summary>
        public bool IsActivated => _active && _syncRoot?.Active == false;

        public bool Selective
        {
            get => _selective;
            set => this.RaiseAndSetIfChanged(ref _selective, value);
        }

        public string Path
        {
            get => _path;
            set => this.RaiseAndSetIfChanged(ref _path, value);
        }

        public string RepositoryName
        {
            get => _repositoryName;
            set => this.RaiseAndSetIfChanged(ref _repositoryName, value);
        }

        public TransferMode TransferMode
        {
            get => _transferMode;
            set => this.RaiseAndSetIfChanged(ref _transferMode, value);
        }

        public UpdateFrequency UpdateFrequency
        {
            get => _updateFrequency;
            set => this.RaiseAndSetIfChanged(ref _updateFrequency, value);
        }

        public bool IsStored => _syncRoot?.IsStored() ?? false;

        /// <summary>
        /// An unstored root is never dirty, whatever was edited. For a stored root, any of the six
        /// edited values differing from the wrapped root makes it dirty.
        /// </summary>
        public bool IsDirty => IsStored && (_active != _syncRoot.Active || 
                               _repositoryName != _syncRoot.RepositoryName ||
                               _path != _syncRoot.Path || _transferMode != _syncRoot.TransferMode ||
                               _updateFrequency != _syncRoot.Frequency || _frozen != _syncRoot.Frozen);

        public void Reset()
        {
            Active = _syncRoot.Active;
            RepositoryName = _syncRoot.RepositoryName;
            Path = _syncRoot.Path;
            TransferMode = _syncRoot.TransferMode;
            UpdateFrequency = _syncRoot.Frequency;
            Frozen = _syncRoot.Frozen;
        }

        /// <summary>
        /// Mutates the wrapped instance in place and returns it, so IsDirty reads false right
        /// afterwards.
        /// </summary>
        public SyncRoot ToSyncRoot()
        {
            _syncRoot.Active = Active;
            _syncRoot.RepositoryName = RepositoryName;
            _syncRoot.Path = Path;
            _syncRoot.TransferMode = TransferMode;
            _syncRoot.Frequency = UpdateFrequency;
            _syncRoot.Frozen = Frozen;

            return _syncRoot;
        }
    }
}
