/*
 * Edits one Repository through bindable copies of its name, display name, device type and
 * platform, plus a checked flag. The wrapped object stays untouched until ToRepository writes the
 * edits back and makes the checked state the new baseline. IsDirty compares the copies with the
 * wrapped repository, and Reset copies its values back. LongRepositoryName is recomputed whenever
 * name, display name or assignment changes. A frozen instance stores nothing through its setters
 * but still raises change notifications.
 */
namespace Welletec.Cloud.UI.ViewModels
{
    using System.Reactive.Linq;
    using ReactiveUI;
    using Welletec.Cloud.Core;
    using Welletec.Cloud.Net;

    using System.Runtime.CompilerServices;

    public class RepositoryViewModel : ReactiveObject
    {
        /// <summary>
        /// When true, setters keep the old value but still raise PropertyChanged, so bindings
        /// re-read the unchanged value.
        /// </summary>
        private readonly bool _frozen;
        private readonly ObservableAsPropertyHelper<string> _longRepositoryName;

        private string _deviceType;
        private string _displayName;
        private bool _isAssigned;
        private bool _isChecked;
        private Repository _repository;
        private string _repositoryName;
        /// <summary>
        /// Checked state at construction or at the last ToRepository; the baseline for IsDirty and
        /// Reset.
        /// </summary>
        private bool _wasChecked;
        private string _platform;

        public RepositoryViewModel(Repository repository, string checkedRepository = null, bool frozen = false)
        {
            _frozen = frozen;

            _repository = repository;
            _repositoryName = repository?.Name;
            _deviceType = repository?.DeviceType;
            _displayName = repository?.DisplayName;
            _platform = _repository?.Platform;

            // Checked only when the repository's name equals checkedRepository; a null repository
            // always starts unchecked.
            _wasChecked = _isChecked = repository != null && repository.Name == checkedRepository;

            // Example: name "Pump01", display name "Lab" and assigned give "Pump01 (Lab)
            // [Assigned]".
            _longRepositoryName = this.WhenAnyValue(x => x.RepositoryName, x => x.DisplayName, x => x.IsAssigned)
                .Select(x => GetLongRepositoryName(x.Item1, x.Item2, x.Item3))
                .ToProperty(this, x => x.LongRepositoryName);
        }

        public string LongRepositoryName => _longRepositoryName.Value;

        public bool IsChecked
        {
            get => _isChecked;
            set => GuardedRaiseAndSetIfChanged(ref _isChecked, value);
        }

        public bool IsAssigned
        {
            get => _isAssigned;
            set => GuardedRaiseAndSetIfChanged(ref _isAssigned, value);
        }

        public bool IsStored => _repository?.IsStored() ?? false;

        public string RepositoryName
        {
            get => _repositoryName;
            set => GuardedRaiseAndSetIfChanged(ref _repositoryName, value);
        }

        /// <summary>
        /// Exposes the pattern text of ClientInfo.RepositoryNameRegex for binding.
        /// </summary>
        public string RepositoryNameFilter => ClientInfo.RepositoryNameRegex.ToString();

        public string DeviceType
        {
            get => _deviceType;
            set => GuardedRaiseAndSetIfChanged(ref _deviceType, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set => GuardedRaiseAndSetIfChanged(ref _displayName, value);
        }

        public string Platform
        {
            get => _platform;
            set => GuardedRaiseAndSetIfChanged(ref _platform, value);
        }

        /// <summary>
        /// Compares name, display name, device type and the checked flag. With a null repository
        /// and untouched null copies, the result is false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_repository?.Name != _repositoryName) return true;
                if (_repository?.DisplayName != _displayName) return true;
                if (_repository?.DeviceType != _deviceType) return true;
                if (_wasChecked != _isChecked) return true;

                return false;
            }
        }

        /// <summary>
        /// An empty or null name is kept as is, and an empty display name leaves the name without
        /// brackets. Example: a null name that is assigned becomes " [Assigned]".
        /// </summary>
        private string GetLongRepositoryName(string name, string displayName, bool isAssigned)
        {
            var nameAndDisplayName = string.IsNullOrEmpty(name) 
                ? name 
                : 
                    string.IsNullOrEmpty(displayName) 
                        ? name 
                        : (name + " (" + displayName + ")");
            if (isAssigned)
            {
                nameAndDisplayName += " [Assigned]";
            }

            return nameAndDisplayName;
        }

        /// <summary>
        /// Goes through the guarded setters, so on a frozen instance it only raises notifications.
        /// </summary>
        public void Reset()
        {
            RepositoryName = _repository?.Name;
            DisplayName = _repository?.DisplayName;
            DeviceType = _repository?.DeviceType;
            Platform = _repository?.Platform;
            IsChecked = _wasChecked;
        }

        /// <summary>
        /// Writes name, display name and device type into the same Repository instance and returns
        /// it. With a null repository, only the checked baseline moves and null is returned.
        /// </summary>
        public Repository ToRepository()
        {
            if (_repository != null)
            {
                _repository.Name = RepositoryName;
                _repository.DisplayName = DisplayName;
                _repository.DeviceType = DeviceType;
            }

            _wasChecked = IsChecked;

            return _repository;
        }

        /// <summary>
        /// Swaps the wrapped repository without touching the edited copies, so IsDirty and Reset
        /// then compare against the new one.
        /// </summary>
        public void UpdateRepository(Repository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// CallerMemberName supplies the property name when a setter calls this.
        /// </summary>
        private void GuardedRaiseAndSetIfChanged<T>(
            ref T backingField, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (_frozen)
            {
                this.RaisePropertyChanged(propertyName);

                return;
            }

            this.RaiseAndSetIfChanged(ref backingField, newValue, propertyName);
        }
    }
}
